/*
 * Runs a board test sequence from the form's Load event: a loop asks for a board serial through a
 * QR dialog, waits until a MODBUSMASTER reading shows the board in the fixture, then runs the
 * checked nodes of treeView1 in index order. The steps flash firmware and a parametrization file
 * through STLINK, calibrate and measure the radio with the sadev.SAdev analyser while sending
 * short text commands to the board over STLinkport, check two outputs, assign an RF address and
 * register the board with the server through SendDataToServer. Writelog and Writeprotocol fill the
 * two text boxes, which EndTest uploads at the end of every board. The power supply on the static
 * GWINSTEKPort is configured per board, switched on before flashing and switched off by ShowError,
 * EndTest and Form_Closed. ShowError is the shared failure path: its first call per board sets
 * error and unchecks every node, so the remaining steps are skipped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Linq;
using System.Net.NetworkInformation;
using Label = System.Windows.Forms.Label;

namespace AutoTester3
{
    public partial class FormW2_WOUT : Form
    {
        /// <summary>
        /// Supplies configuration values by key: port names, baud rate and the fixture id sent with
        /// the board registration.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Every server request goes through SEND; callers split its text reply into lines and
        /// mostly inspect only the first line.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Text command link to the board; opened in the constructor and also read directly after
        /// power cycles to look for the RUN and READY replies.
        /// </summary>
        private SerialPort STLinkport = new SerialPort();
        /// <summary>
        /// Static, so the port and its open state are shared by every instance of this form;
        /// StartTestGWinstek opens it only when it is closed, and Form_Closed closes it.
        /// </summary>
        public static SerialPort GWINSTEKPort = new SerialPort();

        /// <summary>
        /// Analyser handle used by the calibration, channel usage and spectrogram steps; it is
        /// closed in EndTest after each board and again in Form_Closed.
        /// </summary>
        sadev.SAdev spektrak = new sadev.SAdev();
        private Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();

        /// <summary>
        /// Per-board failure flag: cleared at the start of Test, set only by ShowError, and read by
        /// EndTest to pick the OK or ERROR result and the server upload status.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// One-element buffer filled by MODBUSMASTER.ReadFunction; shared by the fixture wait loop
        /// in Start and the output checks in TestDO, so each read overwrites the previous one.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Survives from board to board: once the operator declines printing in CreateLabel, later
        /// good boards in the same session skip the print question.
        /// </summary>
        private bool printlabel = true;
        private string DPSmainserialnumber;
        private string DPSname;
        private string DPSID;
        private string addressID;
        private string FWNAME;
        private string FWID;
        /// <summary>
        /// Filled from server parameter 143 for each board and appended as the value of the RDP
        /// option in the final upload of node 8.
        /// </summary>
        private string RDP = "";
        private string RFaddress;

        /// <summary>
        /// Shared reply buffer reused by nearly every server call, so its contents are only
        /// meaningful right after the call that filled it.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;

        /// <summary>
        /// Fixed sweep settings handed both to spektrak.Spektrum and, unchanged, to SENDSPECTROGRAM
        /// so the server receives the same values used for the capture.
        /// </summary>
        private double center = 2012.5e6;
        private double span = 3975e6;
        private double RBW = 100e3;
        private string mode = "rx";

        /// <summary>
        /// Filled by saGetMax5ChBW during the channel usage step and then overwritten by Spektrum
        /// in CreateSpectrogram before it is uploaded.
        /// </summary>
        private float[] spectrogram = null;
        private string pom1 = "";
        private float frekvencefinal = 0;
        /// <summary>
        /// Result of TestRFCalibrate that TestWriteRFcalibration writes to the board; reset to -1
        /// at the start of each search and left at -1 when no measured point is accepted.
        /// </summary>
        private int calibrationfinal = -1;
        private float amplitudefinal = -200;
        /// <summary>
        /// Selectors for function_UCA, numbered from 0 in declaration order; each one maps to a
        /// single command helper in the dispatcher's switch.
        /// </summary>
        private enum UCA_FC {
            Connect = 0,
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
            SetRFModulation,
        };

        private delegate void BarCodeEnd();

        /// <summary>
        /// Both serial links are opened here, before Load runs Start; a non-numeric MasterBaudrate
        /// setting makes Convert.ToInt32 throw and the form is not created.
        /// </summary>
        public FormW2_WOUT()
        {
            InitializeComponent();

            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// Outer board loop: one iteration per board, from supply setup and serial entry through
        /// Test and EndTest; the loop ends on break and restarts on continue, driven by
        /// FormStart.returnvalue left by the last dialog.
        /// </summary>
        private void Start()
        {
            // Counts empty serial entries over the whole session, not per board: after two retries
            // the third empty entry closes the form.
            int pokusy = 0;

            // Integer division rounds the module id down to a multiple of 1000 for the picture
            // folder, e.g. "4321" gives 4 and then 4000.
            int i = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
            string image = "L:\\WORK-Elektro\\ISO\\VYROBKY\\" + i.ToString() + "\\PN" + FormStart.moduleID + "\\automat\\01_pozor.jpg";

            FormWhatDoNext disconnectcable = new FormWhatDoNext("Zapněte zdroj GW Instek.\r\nPři vkládání udržujte volné kabely tak, aby nebylo možné jejich propojení! ", "Rozumím", "", "", "",
                                                                Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, image);
            // Modal, so nothing below runs until the operator confirms the instruction.
            disconnectcable.ShowDialog();
            
            while (true)
            {
                BtInfo.Visible = false;
                // Cleared per board because UploadChip appends to it and CreateLabel sends it with
                // the registration.
                FWID = "";

                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Rechecks and greys every node, undoing the unchecking and colouring left by the
                // previous board's steps and by ShowError.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                this.Text = FormStart.moduleNAME;

                //najdu obrazek jestlie je a pribinu kliknuti
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                
                //nacteni parametru vyrobku
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143","").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);//143 - Ochrana procesoru
                Writelog("Ochrana procesoru - parametr 143: " + datafromserver[0]);
                // A first line containing "žádná" gives "0"; any other text, including "proti
                // vyčtení" and an empty reply, gives "1".
                if (datafromserver[0].Contains("žádná"))
                {
                    RDP = "0";
                }
                else if (datafromserver[0].Contains("proti vyčtení"))
                {
                    RDP = "1";
                }
                else
                {
                    RDP = "1";
                }

                // Reconfigures the supply for every board, including after a retry via continue.
                StartTestGWinstek();

                MODBUSMASTER.WriteFunction(2, 10, 0x0000, TbLog);

                // Cleared first so that a dialog closed without a scan leaves null instead of the
                // previous board's serial.
                FormStart.qrcode = null;
                FormQRCode getserialnumberDPS = new FormQRCode("Načti DPS");
                getserialnumberDPS.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Logged before validation, padded to six digits, e.g. "42" becomes "000042" and
                // null becomes "000000".
                Writeprotocol("AUT","PCB board number", (DPSmainserialnumber ?? "").PadLeft(6,'0'));

                // Empty, null and "000000" are rejected; the first two rejections restart the
                // loop, the third sets returnvalue 3 and closes.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
                {
                    if (pokusy < 2)
                    {
                        pokusy++;
                        continue;
                    }
                    // After Close the code still falls through to the returnvalue checks below,
                    // where the value 3 clears FormStart.work, closes again and breaks out of the
                    // loop.
                    FormStart.returnvalue = 3;
                    Close();
                }

                else
                {
                    MODBUSMASTER.MaskWriteFunction(2,5,0x0FFF,0x0333,TbLog);
                    FormWhatDoNext ch = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                    // Shown non-modally so the polling loop below can run while the prompt stays
                    // on screen; it is closed once the reading drops.
                    ch.Show();
                    MODBUSMASTER.ReadFunction(2, 20, TbLog, ref values);
                    // Polls every 500 ms until the read value is 100 or lower; DoEvents keeps the
                    // form and prompt painted because the loop runs on the UI thread, and there is
                    // no time limit.
                    while (values[0] > 100)
                    {
                        MODBUSMASTER.ReadFunction(2, 20, TbLog, ref values);
                        Application.DoEvents();
                        Thread.Sleep(500);
                    }
                    ch.Close();

                    Test();
                }

                // FormStart.returnvalue here is whatever the last dialog left, normally the one in
                // EndTest: 1 starts the next board, 2 and 3 close the form with different
                // FormStart.work values, and 4 or anything else ends the loop while the form stays
                // open.
                if (FormStart.returnvalue == 1) { continue; }

                if (FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical";
                    Close();
                }

                if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    Close();
                }

                if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
                break;
            }
        }

        /// <summary>
        /// Runs the checked steps in fixed node order; the indexes 0 to 10 must match the node
        /// order set in InitializeComponent, and node 11 is never tested here because EndTest
        /// always uploads the protocol and log.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            error = false;

            // Node 0 powers the board, loads the firmware list and uploads the first image;
            // FindFWs runs only here, so later uploads rely on this step having filled
            // FormStart.FW for the current module.
            if (treeView1.Nodes[0].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[0];

                MODBUSMASTER.WriteFunction(2, 10, 0x0080, TbLog);
                SendCommandGWInstek("OUTP ON");
                Thread.Sleep(1000);

                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                UploadChip("U5a", "-c SWD UR -OB RDP=0 -ME -P", "", treeView1.Nodes[0]);

                // Power cycle with 2 s waits, after which everything the board sent during the
                // waits is read at once; only a reply containing RUN is logged, a missing one
                // leaves the node as UploadChip set it.
                SendCommandGWInstek("OUTP OFF");
                Thread.Sleep(2000);
                SendCommandGWInstek("OUTP ON");
                Thread.Sleep(2000);

                string uca_response = STLinkport.ReadExisting();
                if (uca_response.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
                
            }
            
            // Same power cycle as node 0, but the expected reply is READY, and both outcomes are
            // logged.
            if (treeView1.Nodes[1].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[1];
                Writelog("UploadChip FW - test");
                UploadChip("U5b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);

                SendCommandGWInstek("OUTP OFF");
                Thread.Sleep(2000);
                SendCommandGWInstek("OUTP ON");
                Thread.Sleep(2000);

                string uca_response = STLinkport.ReadExisting();
                if (uca_response.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    Writelog("Test aplication READY - ERROR");
                }
                
            }

            // The analyser must connect and accept SAConfig before calibration runs; both analyser
            // failures go through ShowError, which unchecks the later steps.
            if (treeView1.Nodes[2].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];

                //Spektrak
                Writelog("SA44A init");
                if (!spektrak.Connect())
                {
                    ShowError("Not possible configure spectrum analyser!");
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (!spektrak.SAConfig())
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else
                    {
                        // TestRFCalibrate colours and unchecks the node itself and calls ShowError
                        // on failure; the assignments here repeat that result.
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

            // Depends on node 2 having stored calibrationfinal; after a failed calibration
            // ShowError has already unchecked this node, so it is skipped.
            if (treeView1.Nodes[3].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];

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

             // A failure inside TestRFChannelUsage already calls ShowError, so only the node
             // colour is set here.
             if (treeView1.Nodes[4].Checked)
            {
                
                treeView1.SelectedNode = treeView1.Nodes[4];

                if (TestRFChannelUsage(treeView1.Nodes[4]))
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.Red;
                }
            }
             
            if (treeView1.Nodes[5].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                if (SETRFAddress(treeView1.Nodes[5]))
                {
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
            }

            // TestDO reports failures through ShowError itself; this block adds the protocol line
            // and the node colour.
            if (treeView1.Nodes[6].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                if (TestDO(treeView1.Nodes[6]))
                {
                    Writeprotocol("DO", "TEST DO", "OK");
                    treeView1.Nodes[6].Checked = false;
                    treeView1.Nodes[6].BackColor = Color.LightGreen;
                }
                else
                {
                    Writeprotocol("DO", "TEST DO", "ERROR");
                    treeView1.Nodes[6].Checked = false;
                    treeView1.Nodes[6].BackColor = Color.Red;
                }
            }

            if (treeView1.Nodes[7].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                //uploud parametrizace
                Writelog("Parametrization sector");
                // Returns 0 only for a failed upload; a module without parameter 144 returns 1 and
                // is not an error.
                if (UploadParametrization("-c SWD UR -P", "", treeView1.Nodes[7]) == 0)
                {
                    ShowError("Parametrization upload ERROR");
                }
            }

            if (treeView1.Nodes[8].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];

                Writelog("UploadChip FW - final");
                // The final image is uploaded with the RDP value read in Start, e.g. RDP "1" gives
                // options ending in "-OB RDP=1 -Rst".
                UploadChip("U5c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[8]);
            }

            if (treeView1.Nodes[9].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[9];
                CreateSpectrogram(treeView1.Nodes[9]);
            }

            // CreateLabel runs only when no earlier ShowError unchecked this node; the refresh and
            // DoEvents repaint the tree after its dialogs.
            if (treeView1.Nodes[10].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[10];
                CreateLabel(FormStart.moduleID, treeView1.Nodes[10]);

                treeView1.Refresh();
                Application.DoEvents();
            }
            
            // Runs whether or not any step failed, so the protocol and log are always uploaded and
            // the supply switched off.
            EndTest();
        }
        /// <summary>
        /// Uploads the protocol and log with the error flag, turns the fixture and supply off,
        /// shows the OK or ERROR result and asks how to continue; the answer is left in
        /// FormStart.returnvalue for the loop in Start.
        /// </summary>
        private void EndTest()
        {
            // Both uploads use the board serial from the QR dialog and the same error flag, so a
            // failed board is marked as such on the server.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            MODBUSMASTER.WriteFunction(2, 10, 0x0040, TbLog);
            

            SendCommandGWInstek("OUTP OFF");
            Writelog("Power disconnected.");
            // The analyser is closed per board and reconnected by node 2 of the next board.
            spektrak.Close();

            if (error == false)
            {
                BtInfo.BackColor = Color.Green;
                BtInfo.Text = "OK";
                BtInfo.Visible = true;
            }
            else
            {
                BtInfo.BackColor = Color.Red;
                BtInfo.Text = "ERROR";
                BtInfo.Visible = true;
                // A notification with the full log is sent only for failed boards.
                email.SEND(this.Name, TbLog.Text);
            }

            // Modal; Start reads the value this dialog leaves in FormStart.returnvalue to decide
            // the next iteration.
            FormWhatDoNext whatdonext = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat",
                                                                Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            whatdonext.ShowDialog();
            
        }

        /// <summary>
        /// Registers the board, its firmware ids and fixture with the server and, on success,
        /// optionally prints a label; the node is unchecked in every outcome.
        /// </summary>
        private void CreateLabel(string IDvyrobku, TreeNode node)
        {
            
            if (error == false)
            {
                //blikam ledkou
                MODBUSMASTER.WriteFunction(2, 13, 0x0F00, TbLog);
                Thread.Sleep(100);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);
                Thread.Sleep(100);
                MODBUSMASTER.WriteFunction(2, 13, 0x0F00, TbLog);
                Thread.Sleep(100);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);
            }

            // FWID holds ids joined with trailing commas, so the last comma is removed, e.g.
            // "17,23," is sent as "17,23"; an empty FWID is sent unchanged.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1,1) : FWID), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Success requires the first reply line to be exactly "OK;" followed by the board
            // serial; anything else is shown to the operator and logged as an error.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");

                if (printlabel == true)
                {
                    FormWhatDoNext whatdonext = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "",
                                                                Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    whatdonext.ShowDialog();


                    // A value of 3 prints and keeps asking on later boards; 1 and any other value
                    // switch printing off for the rest of the session.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            printlabel = false;
                            break;
                        case 3:
                            string textprint = "Otestovano na: " + FormStart.kazetaNAME;
                            string textprint2 = "PN: " + FormStart.moduleID;
                            string textprint3 = DPSname;
                            string textprint4 = FormStart.uzivatelJmeno;
                            string textprint5 = System.DateTime.Now.ToString();
                            string textprint6 = DPSmainserialnumber;
                            string textprint7 = "DPSSN: " + DPSmainserialnumber;
                            string textprint8 = "TESTED";
                            string textprint9 = "1";
                            string printername = FormStart.printerNAME;

                            PrintLabelviamng labelprint = new PrintLabelviamng();
                            labelprint.Print(textprint, textprint2, textprint3, textprint4, textprint5, textprint6, textprint7, textprint8, textprint9, printername);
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
                // Server rejection is reported with a message box and a protocol line, without
                // ShowError, so the error flag is not set by this path.
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" +datafromserver[0], "ERROR");
            }
            node.Checked = false;
        }

        /// <summary>
        /// Shared failure handler: powers off on every call, but only the first call per board
        /// flashes the fixture lamp, offers a label, writes the protocol line, unchecks every node
        /// and sets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            // Power goes off even on later calls when error is already set.
            SendCommandGWInstek("OUTP OFF");
            if (error == false)
            {

                //blikam kontrolkou
                MODBUSMASTER.WriteFunction(2, 13, 0x0F00, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 0x0F00, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 0x0F00, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);

                FormWhatDoNext nastalachyba = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad",
                                                                Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                nastalachyba.ShowDialog();

                switch (FormStart.returnvalue)
                {
                    case 1:
                        // The message is padded to 130 characters and split into two label lines,
                        // e.g. a 20-character message gives 20 characters plus 40 spaces in the
                        // first part and 70 spaces in the second; characters past 130 do not reach
                        // the label.
                        chyba = chyba.PadRight(130, ' ');
                        string textprint = "ERROR: ";
                        string textprint2 = chyba.Substring(0, 60);
                        string textprint3 = chyba.Substring(60, 70);
                        string textprint4 = FormStart.uzivatelJmeno;
                        string textprint5 = System.DateTime.Now.ToString();
                        string textprint6 = DPSmainserialnumber;
                        string textprint7 = DPSmainserialnumber;
                        string textprint8 = "ERROR";
                        string textprint9 = "1";
                        string printername = FormStart.printerNAME;

                        PrintLabelviamng labelprint = new PrintLabelviamng();
                        labelprint.Print(textprint, textprint2, textprint3, textprint4, textprint5, textprint6, textprint7, textprint8, textprint9, printername);
                        break;
                    case 3:
                        break;
                    case 4:
                        // Shows the defects form modally; afterwards the same protocol line and
                        // node reset follow as for the other choices.
                        AT.FormShowDefects formchyby = new AT.FormShowDefects();
                        formchyby.ShowDialog();
                        break;
                }

                // The padded message is logged, so the protocol line can carry trailing spaces.
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                // Unchecking every node makes each remaining if block in Test skip, including
                // CreateLabel; EndTest still runs.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }

        }

        /// <summary>
        /// Loads the firmware rows for a module into FormStart.FW: one row per non-empty reply line
        /// after the first, with columns image designation, processor type, file name and firmware
        /// id.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            //rozpadnout a pak hledat

            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first line is blanked so it is skipped, and the array has one row fewer than the
            // reply has lines, e.g. three lines give two rows; an empty line after the data leaves
            // the last row null.
            datafromserver[0] = "";
            int i = 0;
            FormStart.FW = new string[datafromserver.Length-1, 4];
            foreach (string radka in datafromserver)
            {
                if (radka != "")
                {
                    rozdelenaradka = radka.Split(';');
                                        
                    // Each non-empty line must have at least seven semicolon fields or the index
                    // throws; the board name and id are taken from every row, so the last row's
                    // values remain.
                    FormStart.FW[i, 0] = rozdelenaradka[4];
                    FormStart.FW[i, 1] = rozdelenaradka[3];   //typ procesoru
                    // Forward slashes are turned into backslashes so the file name can be used as
                    // a Windows path.
                    FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\"); //nazev souboru
                    FormStart.FW[i, 3] = rozdelenaradka[0];  //ID FW
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];

                    Writelog("Nalezený FW #" + i);
                    i++;
                }
            }
            
        }
        /// <summary>
        /// Looks for a firmware row whose image designation contains oznaceninaDPS and whose
        /// processor type contains a known processor key, checks the board's state on the server,
        /// and calls the programming method named in FormStart.PROCESORTYPE for that processor.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string functionname = FormStart.PROCESORTYPE[j, 1];
                            // An empty function name stops the search with a message box only, so
                            // this path leaves the error flag unchanged and the node uncoloured.
                            if (functionname == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", @"POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                return;
                            }


                            // The server check runs only with a scanned serial; without one
                            // nothing is uploaded and the method ends in the final ShowError.
                            if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");

                                // Codes 1, 4 and 5 end the upload; code 2 releases the board
                                // automatically; code 3 asks the operator whether to release it;
                                // any other "error;" text breaks only the inner processor loop, so
                                // the outer firmware loop continues.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;2"))
                                {
                                    // Release request for code 2; programming continues only when
                                    // its first line contains OK.
                                    string[] pomocnyretezec = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                    Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                    if (pomocnyretezec[0].Contains("OK") && pomocnyretezec[0] != null)
                                    {
                                    }
                                    else
                                    {
                                        ShowError("Desku nebylo možné uvolnit k programování!\r\n" + pomocnyretezec[0]);
                                        return;
                                    }
                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult result;
                                    // The operator decides; No ends the upload through ShowError
                                    // with the server's text.
                                    result = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);

                                    if (result == DialogResult.Yes)
                                    {
                                        string[] pomocnyretezec = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;",""), "ERROR");
                                        if (pomocnyretezec[0].Contains("OK"))
                                        {
                                        }
                                        else
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + pomocnyretezec[0]);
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
                                    break;
                                }


                                // GetMethod with only a name finds public methods, so the method
                                // named in the processor table must be public, take three strings
                                // and return int, as UploadSTlink does; a name that is not found
                                // makes GetMethod return null.
                                Type thisType = this.GetType();
                                MethodInfo methodInfo = thisType.GetMethod(functionname);
                                // The designation is passed as the method's first argument; a
                                // return of 1 counts as success.
                                if (((int)methodInfo.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs })) == 1)
                                {
                                    Writeprotocol("FW ", FormStart.FW[i, 2].ToString(), "OK");
                                    // Firmware ids and names are appended with a trailing comma,
                                    // which CreateLabel strips from FWID.
                                    FWID = FWID + FormStart.FW[i, 3] + ',';
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ',';
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    // Returns after the first successful upload, so at most one
                                    // image is written per call.
                                    return;
                                }
                                else
                                {
                                    // A failed upload does not return: the search goes on to
                                    // further matching rows, and the final ShowError after the
                                    // loops is reached as well.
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
        /// <summary>
        /// Programming method reached through reflection from UploadChip: it picks the firmware
        /// file via STLINK, copies it to a fixed local temp folder and uploads that copy; exit code
        /// 0 gives 1, anything else 0.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {

            STLINK Uploadpriface = new STLINK();
            Uploadpriface.FoundFW(oznaceniprocesoru);
            string adresar = System.IO.Path.GetDirectoryName(Uploadpriface.lastfirmware);
            // The copy overwrites an earlier file of the same name in the temp folder.
            System.IO.File.Copy(Uploadpriface.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(Uploadpriface.lastfirmware),true);

            Writelog("C:\\Pracovni\\AT\\Tempfiles\\" + System.IO.Path.GetFileName(Uploadpriface.lastfirmware) + " " + preargs + " " + postargs);
            Uploadpriface.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + System.IO.Path.GetFileName(Uploadpriface.lastfirmware), preargs, postargs);
            if (Uploadpriface.exitcode == 0)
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

        
        /// <summary>
        /// The whole session runs inside this handler, so Load does not return until the board loop
        /// in Start ends.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();
        }
        /// <summary>
        /// The supply is switched off before its port is closed, because SendCommandGWInstek does
        /// nothing once the port is closed.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            STLinkport.Close();
            spektrak.Close();

            SendCommandGWInstek("OUTP OFF");
            GWINSTEKPort.Close();
        }
        /// <summary>
        /// Opens the supply port when needed and sends the mode, range, current limit, offset and
        /// voltage commands; any exception is caught and logged once, and later commands on a
        /// closed port are then skipped.
        /// </summary>
        private void StartTestGWinstek()
        {
            try
            {
                // Setting PortName on an open SerialPort throws, so the name is set only when the
                // port is closed.
                if (!GWINSTEKPort.IsOpen) { GWINSTEKPort.PortName = findsetting.FindValueOf("GWInstekPort"); GWINSTEKPort.Open(); }

                SendCommandGWInstek("MODE ACDC-INT");
                Writelog("Power source mode: MODE ACDC-INT");
                SendCommandGWInstek("VOLT:RANG 200");
                Writelog("Power source range: 200V");
                SendCommandGWInstek("CURR:LIM:AVE 1");
                Writelog("Power source current max: 1 A");
                SendCommandGWInstek("VOLT:OFFS 0");
                SendCommandGWInstek("VOLT 150");
                // Written straight to TbLog rather than through Writelog; the one-second sleep
                // gives the supply time after the voltage command.
                TbLog.AppendText(System.DateTime.Now.ToString() + ": Power source level: 150V AC\r\n");
                Thread.Sleep(1000);
            }
            catch
            {
                Writelog("GW Instek power source error!");
            }
            
        }
        
       
        

        /// <summary>
        /// Click handler for picture boxes; non-PictureBox senders are ignored, and a clicked
        /// picture has its ImageLocation started as a process.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox clickedImage = sender as PictureBox;
            if (clickedImage != null)
            {
                Process.Start(clickedImage.ImageLocation);
            }
        }

        
        /// <summary>
        /// Every log entry ends up on one timestamped line because CR and LF are replaced by
        /// spaces; DoEvents and the refreshes keep the box painted while the test loop blocks the
        /// UI thread.
        /// </summary>
        private void Writelog (string message)
        {
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 60 characters before the status column, e.g. "DO:
        /// TEST DO" is 11 characters and gets 49 spaces, then "|OK|"; text of 60 characters or more
        /// is not padded.
        /// </summary>
        private void Writeprotocol (string fce, string message, string Status)
        {
            TbLog.Refresh();
            string pom1 = fce + ": " + message;
            int pom2 = 60 - pom1.Length;
            string pom3 = pom1;
            for (int i = 0; i < pom2; i++)
            {
                pom3 = pom3 + " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + pom3 + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Moves the splitter right, widening TbLog in Panel1 at the expense of TbProtokol.
        /// </summary>
        private void TbLog_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }

        /// <summary>
        /// Moves the splitter left, widening TbProtokol in Panel2.
        /// </summary>
        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }

        /// <summary>
        /// Opens STLinkport with the configured name at 115200 8N1; an already open port is closed
        /// first because PortName cannot be changed while open.
        /// </summary>
        private void OpenCommunicationwithmodule()
        {
            if (STLinkport.IsOpen == false)
            {
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                
                // These timeouts apply to blocking reads and writes; ReadExisting, used by
                // Read_UCA, returns at once with whatever is buffered.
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

        /// <summary>
        /// Searches for the board's RF calibration value: with the carrier on, it sets a
        /// calibration value, measures the peak frequency with the analyser and steps the value
        /// toward the target frequency, keeping the best point; a best error below 2000 Hz passes.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
            float centrefreq = 0;
            float level = 0;
            // Holds the best frequency error so far and is also the pass criterion at the end; the
            // failure branches below set it to values of 2000 or more.
            float tol = (float)1e7;
            string receivedvalue = "";
            string retezec = "";
            string pomstr = "";

            receivedvalue = function_UCA(UCA_FC.SetRFNosna, "1");
            // The reply must match exactly, the echoed command line followed by the spaced reply;
            // any other text skips the search and tol stays 1e7, so the step fails.
            if (receivedvalue != "N1" + "\r\n" + "N 1" + "\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + receivedvalue);
            }
            else
            {

                // hledani kalibrace
                int pom = 0;
                // The search starts at calibration 20, aims at excfreq, runs at most 32 steps and
                // keeps the calibration within 0 to 63.
                int pomcal = 20;
                float delta1 = (float)1e6;
                float delta = (float)1e6;
                float excfreq = (float)867.95e6;
                calibrationfinal = -1;

                for (pom = 0; pom < 32; pom++)
                {
                    Writelog("");

                    function_UCA(UCA_FC.SetRFCal, pomcal.ToString());
                    Thread.Sleep(400);
                    // Up to three analyser reads are tried until a peak of at least -90 dBm
                    // appears.
                    for (int j = 3; j > 0; j--)
                    {
                        spektrak.saGetMax(ref centrefreq, ref level);
                        if (level >= -90)
                        {
                            break;
                        }
                    }

                    // No peak after three reads ends the search with tol 1e6, which fails the
                    // check below.
                    if (level < -90)
                    {
                        Writelog("No carrier found");
                        tol = (float)1e6;
                        break;
                    }

                    delta1 = (centrefreq - excfreq);
                    delta = delta1;
                    if (delta < 0) delta = -delta; // abs(delta)
                    Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", pomcal, centrefreq / 1e6f, level, delta1));

                    // A point is kept only while the error keeps shrinking; the first point that
                    // is not better ends the search and the previous best stays.
                    if (delta < tol)
                    {
                        tol = delta;
                        calibrationfinal = pomcal;
                        frekvencefinal = centrefreq;
                        amplitudefinal = level;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }

                    // The error in Hz divided by 1500 gives the step size: above 2 the calibration
                    // moves by its integer part, otherwise by one; a measured frequency above the
                    // target raises the value, below it lowers it.
                    delta /= 1500;

                    if (delta1 > 0)
                    {
                        // Example: 867.959 MHz is 9000 Hz high, 9000 / 1500 = 6, so 20 becomes 26;
                        // at 867.9515 MHz the error is 1500, kept, step 1 gives 27; at 867.9485
                        // MHz the error is 1500 again, not smaller, so the search ends with 26 and
                        // passes.
                        if (delta > 2)
                        {
                            pomcal = pomcal + (int)delta;
                        }
                        else
                        {
                            pomcal++;
                        }
                        // Leaving the 0 to 63 range ends the search with a tol that fails the
                        // check below.
                        if (pomcal > 63)
                        {
                            tol = (float)1e8;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }                        
                    else
                    {
                        if (delta > 2)
                        {
                            pomcal = pomcal - (int)delta;
                        }
                        else
                        {
                            pomcal--;
                        }
                        if (pomcal < 0)
                        {
                            tol = (float)1e7;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }
                }

                // pom is the index of the step that ended the loop, so pom + 1 is the step count
                // when the loop breaks.
                Writelog("Aproximation steps: -----------" + (pom + 1) + "-----------");
                Writelog("Frequency  : " + string.Format("{0:N6}", frekvencefinal / 1e6f) + " MHz");
                retezec = "Calibration: " + calibrationfinal;
                Writelog(retezec);
                pomstr = "Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm";
                Writelog(pomstr);

            }
            // The carrier is switched off in every case, even after an invalid switch-on reply.
            receivedvalue = function_UCA(UCA_FC.SetRFNosna, "0");
            pomstr = "N 0";
            if (receivedvalue.Contains(pomstr) == false)
            {
                Writelog("ERROR command N 0");
            }

            // Pass needs a best error below 2000 Hz; the failure branch calls ShowError and then
            // shows a further dialog.
            if (tol < 2000)
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1e6f, amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1e6f, amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration Error");
                FormWhatDoNext nelzensat = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "",
                                                                Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                nelzensat.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Dispatches a UCA_FC selector to its command helper and returns that helper's reply text;
        /// a selector not in the switch returns "Error command.".
        /// </summary>
        private string function_UCA(UCA_FC funkce, string data="")
        {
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
                    return SetRFNosna(data);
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


        /// <summary>
        /// Drains stale input, sends the command and drops the first two characters of the reply;
        /// replies shorter than two characters are returned unchanged.
        /// </summary>
        private string ReadRegister(string data)
        {
            Read_UCA_buffer();

            Write_UCA("R " + data);

            pom1 = Read_UCA();
            if (pom1.Length < 2)
            { return pom1; }
            else
                return pom1.Substring(2);

        }
        private string WriteRegister(string data)
        {
            Read_UCA_buffer();

            Write_UCA("W " + data);

            pom1 = Read_UCA();
            if (pom1.Length < 2)
            { return pom1; }
            else
                return pom1.Substring(2);

        }
        private string ReadRFCal()
        {
            Read_UCA_buffer();

            Write_UCA("C");

            pom1 = Read_UCA();
            if (pom1.Length < 2)
            { return pom1; }
            else
                return pom1.Substring(2);
        }
        /// <summary>
        /// Returns the whole reply; TestWriteRFcalibration compares it with the expected echo and
        /// reply exactly.
        /// </summary>
        private string WriteRFCal(string data)
        {
            Read_UCA_buffer();

            Write_UCA("C" + data);
            Thread.Sleep(100);

            return Read_UCA();
        }
        private string ReadADCal()
        {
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
        /// <summary>
        /// Waits 1500 ms, longer than the other helpers, before reading, because Read_UCA returns
        /// only what has already arrived.
        /// </summary>
        private string ReadValue()
        {
            Read_UCA_buffer();

            Write_UCA("A");
            Thread.Sleep(1500);

            pom1 = Read_UCA();
            if (pom1.Length < 2)
            { return pom1; }
            else
                return pom1.Substring(2);
        }
        /// <summary>
        /// Only "1" and "0" are sent; other input returns an error text without sending, after the
        /// input buffer has already been drained.
        /// </summary>
        private string SetRFRx(string data)
        {
            Read_UCA_buffer();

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
        /// <summary>
        /// Same input rule as SetRFRx; TestRFCalibrate expects the exact reply "N1\r\nN 1\r\n" for
        /// "1".
        /// </summary>
        private string SetRFNosna(string data)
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
        /// <summary>
        /// Sends the calibration value in decimal after "O"; TestRFCalibrate ignores the reply and
        /// waits 400 ms before measuring.
        /// </summary>
        private string SetRFCal(string data)
        {
            Read_UCA_buffer();

            Write_UCA("O" + data);
            Thread.Sleep(100);

            return Read_UCA();
        }
        private string SetECHO(string data) // 1 - nasazeni ECHA 0 - vypnuti ECHA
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
            Thread.Sleep(200);

            pom1 = Read_UCA();
            if (pom1.Length < 2)
            { return pom1; }
            else
                return pom1.Substring(2);
        }
        private string WriteSN(string data)
        {
            Read_UCA_buffer();

            Write_UCA("S" + data);
            Thread.Sleep(200);

            return Read_UCA();
        }

        /// <summary>
        /// The reply is not read, so the fixed text returned says nothing about the board's
        /// response.
        /// </summary>
        private string Reset()
        {
            Read_UCA_buffer();

            Write_UCA("B 1");
            return "Reset sended.";
        }

        /// <summary>
        /// Returns a fixed value without reading the reply; ClearLCD below behaves the same way.
        /// </summary>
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

        /// <summary>
        /// Drains anything left on the port before a new command so the next reply is not mixed
        /// with old text; non-empty leftovers are logged and returned.
        /// </summary>
        private string Read_UCA_buffer()
        {
            string readtext;

            readtext = Read_UCA();
            if (readtext != "")
            {
                Writelog("Error bad text: \"" + readtext + "\"");
            }
            else
            {
                readtext = "";
            }
            return readtext;
        }
        /// <summary>
        /// Appends CR LF to each command; on a closed port it returns an empty string and sends
        /// nothing, otherwise it returns the command text.
        /// </summary>
        private string Write_UCA(string data)
        {
            if (STLinkport.IsOpen != true)
            {
                return "";
            }
            STLinkport.Write(data + "\r\n");
            Writelog("Write: \"" + data + "\"");
            this.Refresh();

            return data;
        }
        /// <summary>
        /// ReadExisting does not wait, so callers sleep before calling this; the text is cut at the
        /// first space followed by CR LF, e.g. "C 25 \r\nxyz" becomes "C 25", while replies without
        /// that sequence are returned whole.
        /// </summary>
        private string Read_UCA()
        {
            if (STLinkport.IsOpen != true)
            {
                return "";
            }

            string data;
            data = STLinkport.ReadExisting();
            Writelog("Read: \"" + data + "\"");

            int i = data.IndexOf(" \r\n");
            if (i > -1)
                data = data.Substring(0, i);

            return data;
        }

        /// <summary>
        /// Reached through UCA_FC.Connect: on a closed port it applies the settings and the given
        /// port name, opens, clears both buffers and sets a 10 s read timeout, returning "1" or
        /// "0"; an open port is reopened with its old settings and com is not applied.
        /// </summary>
        private string spustMaster(string com)
        {
            if (STLinkport.IsOpen != true)
            {
                try
                {
                    STLinkport.PortName = com;
                    STLinkport.BaudRate = 115200;
                    STLinkport.DataBits = 8;
                    STLinkport.Parity = Parity.None;
                    STLinkport.StopBits = StopBits.One;
                    STLinkport.WriteBufferSize = 30000;

                    // Close on a port that is not open does nothing, so the following Open always
                    // starts from a closed port.
                    STLinkport.Close();
                    STLinkport.Open();

                    STLinkport.DiscardOutBuffer();
                    STLinkport.DiscardInBuffer();

                    Writelog("Spusten com pro mastra");

                    # region Timeout
                    STLinkport.ReadTimeout = 10000;
                    STLinkport.ReadExisting();

                    #endregion
                    return "1";
                }
                catch
                {
                    Writelog("Nepodarilo se spustit com pro mastra");
                    return "0";
                }
            }
            else
            {
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();
                STLinkport.Open();
                return "1";
            }


        }

        /// <summary>
        /// Returns "1" after closing and "0" if Close throws; the error is only logged.
        /// </summary>
        private string MasterClose()
        {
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

        /// <summary>
        /// Writes calibrationfinal to the board and expects the exact echo and reply, e.g. 27 sends
        /// "C27" and expects "C27\r\nC 27\r\n"; a mismatch fails through ShowError and a further
        /// dialog.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
        {
            string pom2 = calibrationfinal.ToString();
            string pom1 = function_UCA(UCA_FC.WriteRFCal, pom2);
            string pomradka = "C" + pom2 + "\r\nC " + pom2 + "\r\n";

            Writelog("Požadovaná odpověď: " + pomradka + ", vyčtená odpoveď: " + pom1);
            if (pom1 != pomradka) 
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext nelzensat = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "",
                                                                Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                nelzensat.ShowDialog();
                return false;
            }
            else
            {
                Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal.ToString(), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            
        }

        /// <summary>
        /// Runs with modulation on three channel-usage measurements and one emission measurement
        /// above 1 GHz, then with receive mode on two emission measurements; any failed limit or
        /// bad command reply clears ok, but the remaining measurements still run before the final
        /// verdict.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            float frekvence = 0;
            float amplituda = 0;
            float frekvence1 = 0;
            float fc1 = 0;
            float aa1 = 0;
            float aa2 = 0;
            string receivedvalue = "";
            bool ok = true;

            receivedvalue = function_UCA(UCA_FC.SetRFModulation, "1");
            if (receivedvalue != "X1" + "\r\n" + "X 1" + "\r\n")
            {
                Writelog("Invalid response on Modulation ON, resp: " + receivedvalue);
                ok = false;
            }
            else
            {
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref frekvence, ref amplituda, ref frekvence1, ref aa2, ref fc1, ref aa1);
                Writelog(string.Format("chb 1: " , ""));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", frekvence / 1e6f) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amplituda) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amplituda - aa2) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", frekvence1 / 1e6f) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", aa2) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", fc1 / 1e6f) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", aa1) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", aa1 - aa2) + "dBm");
                // Side levels are taken relative to the centre level aa2, e.g. a side peak of -50
                // dBm against -10 dBm gives -40, which passes the -30 limit; both sides must pass.
                if (((aa1 - aa2) < (-30)) && ((amplituda - aa2) < (-30)))
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (amplituda - aa2), (aa1 - aa2)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (amplituda - aa2), (aa1 - aa2)), "ERROR");
                    ok = false;
                }

                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref frekvence, ref amplituda, ref frekvence1, ref aa2, ref fc1, ref aa1);
                Writelog(string.Format("chb 2: ", ""));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", frekvence / 1e6f) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amplituda) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amplituda - aa2) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", frekvence1 / 1e6f) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", aa2) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", fc1 / 1e6f) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", aa1) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", aa1 - aa2) + "dBm");
                // The wider spans use a stricter -36 dB limit on both sides.
                if (((aa1 - aa2) < (-36)) && ((amplituda - aa2) < (-36)))
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (amplituda - aa2), (aa1 - aa2)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (amplituda - aa2), (aa1 - aa2)), "ERROR");
                    ok = false;
                }

                spektrak.SAConfig5chBW();
                spektrak.saGetMax5ChBW(ref frekvence, ref amplituda, ref frekvence1, ref aa2, ref fc1, ref aa1, ref spectrogram);
                Writelog(string.Format("chb 5: ", ""));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", frekvence / 1e6f) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amplituda) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amplituda - aa2) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", frekvence1 / 1e6f) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", aa2) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", fc1 / 1e6f) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", aa1) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", aa1 - aa2) + "dBm");
                if (((aa1 - aa2) < (-36)) && ((amplituda - aa2) < (-36)))
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (amplituda - aa2), (aa1 - aa2)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (amplituda - aa2), (aa1 - aa2)), "ERROR");
                    ok = false;
                }

                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvence, ref amplituda);
                Writelog(string.Format("emission > 1 GHz: ", ""));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", frekvence / 1e6f) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", amplituda) + "dBm");
                // This limit is absolute, not relative to the centre: the peak above 1 GHz must be
                // below -30 dBm.
                if (amplituda < (-30))
                {
                    Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1e6f, amplituda), "OK");
                }
                else
                {
                    Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1e6f, amplituda), "ERROR");
                    ok = false;
                }
            }

            // Modulation is switched off whether or not it was switched on; a bad reply is only
            // logged and does not clear ok.
            receivedvalue = function_UCA(UCA_FC.SetRFModulation, "0");
            string pomradka = "X0" + "\r\n" + "X 0" + "\r\n";
            if (receivedvalue != pomradka)
            {
                Writelog("ERROR command X0");
            }


            receivedvalue = function_UCA(UCA_FC.SetRFRx, "1");
            if (receivedvalue != "F1" + "\r\n" + "F 1" + "\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + receivedvalue);
                ok = false;
            }
            else
            {
                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref frekvence, ref amplituda);
                Writelog(string.Format("emission < 1 GHz: ", ""));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", frekvence / 1e6f) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", amplituda) + "dBm");
                // Receive-mode emission limits are absolute: below -57 dBm under 1 GHz and below
                // -47 dBm above it.
                if (amplituda < (-57))
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1e6f, amplituda), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1e6f, amplituda), "ERROR");
                    ok = false;
                }

                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvence, ref amplituda);
                Writelog(string.Format("emission > 1 GHz: ", ""));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", frekvence / 1e6f) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", amplituda) + "dBm");
                if (amplituda < (-47))
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1e6f, amplituda), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1e6f, amplituda), "ERROR");
                    ok = false;
                }
            }

            // Reads and drops pending text so that Read_UCA_buffer inside SetRFRx does not log it
            // as bad text.
            string uca_response = STLinkport.ReadExisting();

            receivedvalue = function_UCA(UCA_FC.SetRFRx, "0");
            pomradka = "F0" + "\r\n" + "F 0" + "\r\n";
            if (receivedvalue != pomradka)
            {
                Writelog("ERROR command F0");
            }
            else
            {
                Writelog("Ukončení měření emisí.");
            }

            // A failure colours the node, goes through ShowError and returns false; success
            // colours the node green.
            if (!ok)
            {
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF channel usage / emission - ERROR");
                return false;
            }

            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Drives the outputs with D0, D1 and D2 and, after 1 s each, expects the fixture reading
        /// to be 0, 1 and 2; the first mismatch calls ShowError and returns, so the closing D0 is
        /// sent only after all three pass.
        /// </summary>
        private bool TestDO(TreeNode node)
        {


            Read_UCA_buffer();
            Write_UCA("D0");
            pom1 = Read_UCA();

            Thread.Sleep(1000);
            MODBUSMASTER.ReadFunction(2, 17, TbLog, ref values);
            Writelog(values[0].ToString());
            if (values[0] == 0)
            {
                Writelog("DO1 OFF OK.");
                Writelog("DO2 OFF OK.");
            }
            else
            {
                ShowError("DO1 OFF or DO2 OFF ERROR.");
                return false;
            }

            Write_UCA("D1");
            pom1 = Read_UCA();

            Thread.Sleep(1000);
            MODBUSMASTER.ReadFunction(2, 17, TbLog, ref values);
            Writelog(values[0].ToString());
            if (values[0] == 1)
            {
                Writelog("DO1 ON OK.");
                Writelog("DO2 OFF OK.");
            }
            else
            {
                ShowError("DO1 ON or DO2 OFF ERROR.");
                return false;
            }

            Write_UCA("D2");
            pom1 = Read_UCA();

            Thread.Sleep(1000);
            MODBUSMASTER.ReadFunction(2, 17, TbLog, ref values);
            Writelog(values[0].ToString());
            if (values[0] == 2)
            {
                Writelog("DO1 OFF OK.");
                Writelog("DO2 ON OK.");
            }
            else
            {
                ShowError("DO1 OFF or DO2 ON ERROR.");
                return false;
            }

            Write_UCA("D0");
            pom1 = Read_UCA();

            return true;
        }

        /// <summary>
        /// Requests an RF address from the server, writes it to the board as a decimal serial
        /// number, checks the echo and then reports the pairing back to the server.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku="+ FormStart.moduleID +"&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');
            if(rozdelenaradka[0].Contains("OK"))
            {
                //save RF-address
                RFaddress = rozdelenaradka[1].Replace("0x","").Replace("0X","");
                string dec = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);

                // Clearing both buffers here leaves Read_UCA_buffer inside WriteSN nothing to
                // report.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();  
                string response = function_UCA(UCA_FC.WriteSN, dec);

                string pomradka = "S" + dec + "\r\n" + "S " + dec ;

                Writelog("Požadovaná odpověď: " + pomradka);
                Writelog("Vyčtená odpoveď   : " + response);
                // A Contains check, so the reply may carry extra text after the expected echo and
                // reply.
                if (response.Contains(pomradka))
                {
                    //Uloz se na server
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    if (rozdelenaradka[0].Contains("OK"))
                    {
                        //ulozeno
                        Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                        return true;
                    }
                    else
                    {
                        // A server-side failure returns false without ShowError, so Test only
                        // colours the node red and the error flag stays as it was.
                        Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                        Writelog(rozdelenaradka[0]);
                        return false;
                    }
                }
                else
                {
                    //shozeno
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext nelzensat = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "",
                                                                    Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    nelzensat.ShowDialog();
                    return false;
                }
            }
            else
            {
                // An address request that does not contain OK also returns false without
                // ShowError.
                Writelog("RFaddres not generated.");
                return false;
            }
        }

        /// <summary>
        /// Calls made while the port is closed, including after a failed open in StartTestGWinstek,
        /// return without sending or logging.
        /// </summary>
        private void SendCommandGWInstek(string command)
        {
            if (GWINSTEKPort.IsOpen == false)
            { return; }

            GWINSTEKPort.Write(command + "\r\n");
            Writelog("GW Instek command: " + command);
        }
        /// <summary>
        /// Returns whatever the supply has sent so far, with all CR and LF removed.
        /// </summary>
        private string ReadRequest()
        {
            string prectene = GWINSTEKPort.ReadExisting();
            prectene = prectene.Replace("\r", "").Replace("\n", "");
            return prectene;
        }

        /// <summary>
        /// Captures a spectrum into spectrogram, uploads it as newline-joined values with the sweep
        /// settings, and treats a server reply containing OK as a pass; the node is unchecked
        /// before the capture.
        /// </summary>
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");

            //spektogram
            node.Checked = false;
            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");

                string createspectrogramresult = SERVER.SENDSPECTROGRAM(DPSmainserialnumber,
                                                                        "spektrogram",
                                                                        string.Join("\n", spectrogram),
                                                                        center,
                                                                        span,
                                                                        RBW,
                                                                        mode);
                // The server's reply text is written as the protocol status, so the protocol shows
                // the server's own verdict.
                if (createspectrogramresult.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + createspectrogramresult);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", createspectrogramresult);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + createspectrogramresult);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", createspectrogramresult);
                    ShowError("Vyhodnocení spektrogramu " + createspectrogramresult);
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

        /// <summary>
        /// Reads parameter 144 as a file path, copies that file to the temp folder and uploads it
        /// with STLINK; a reply containing "error" counts as no parametrization and still returns
        /// 1.
        /// </summary>
        public int UploadParametrization(string preargs, string postargs, TreeNode node)
        {
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=144", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Parametrizační sektor - parametr 144: " + datafromserver[0]);
            
            if (!datafromserver[0].Contains("error"))
            {
                STLINK Uploadpriface = new STLINK();
                string adresar = System.IO.Path.GetDirectoryName(datafromserver[0]);
                string soubor = System.IO.Path.GetFileName(datafromserver[0]);
                // The copy overwrites an earlier temp file of the same name.
                System.IO.File.Copy(datafromserver[0], @"C:\Pracovni\AT\Tempfiles\" + soubor, true);

                Writelog("C:\\Pracovni\\AT\\Tempfiles\\" + soubor + " " + preargs + " " + postargs);
                Uploadpriface.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + soubor, preargs, postargs);
                // Exit code 0 gives 1 with a green node; any other code gives 0, which Test
                // reports through ShowError.
                if (Uploadpriface.exitcode == 0)
                {
                    Writelog("Parametrization upload OK.");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                    return 1;
                }
                else
                {
                    Writelog("Parametrization upload ERROR.Exit code: " + Uploadpriface.exitcode);
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return 0;
                }
            }
            else
            {
                Writelog("Parametrization not exist.");
                node.BackColor = Color.LightGray;
                node.Checked = false;
                return 1;
            }

        }
    }
}
