/*
 * Runs one production station through each board: Form_Load calls Start, which loops by goto: scan
 * a serial, wait for the fixture through Modbus register 22, call Test, then EndTest. Test walks
 * treeView1's nodes in order and runs each step still checked, and each step colours and unchecks
 * its node. Steps reach the board over STLinkport through function_UCA's short text commands, the
 * supply through RIGOLDP832A SCPI lines, the analyser through spektrak and the server through
 * SERVER. Shared fields carry results between steps, and ShowError sets error once and unchecks
 * every node, so later steps are skipped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using System.Diagnostics;
using System.Web.Script.Serialization;
using System.IO;
using scpioverlan;
using sadev;

using Modbus_Poll_CS;

namespace AutoTester3
{
	public partial class FormW1_W100 : Form
	{
        
        /// <summary>
        /// Reset by Test for each board and set only by ShowError. It gates ShowError's one-time
        /// dialog, CreateLabel's register pulses, EndTest's OK or ERROR display and e-mail, and it
        /// is sent with the protocol and log.
        /// </summary>
        bool error = false;
        /// <summary>
        /// Source of named settings used here: Modbus port and baud rate, STLinkport name, supply
        /// IP address and fixture id.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Serial link to the board under test. Every function_UCA command and the RUN and READY
        /// checks in Test go through it; the constructor opens it and Form_Closed closes it.
        /// </summary>
        System.IO.Ports.SerialPort STLinkport = new System.IO.Ports.SerialPort();
        public static SerialPort GWINSTEKPort = new SerialPort();
        /// <summary>
        /// SCPI over LAN connection. StartTestRigol connects it for each board; Test, ShowError and
        /// EndTest switch output CH1 with it.
        /// </summary>
        LANSCPI RIGOLDP832A = new LANSCPI();

        /// <summary>
        /// Analyser used by calibration, channel usage and spectrogram. EndTest closes it after
        /// every board and Connect is called only at node 2, so nodes 4 and 5 rely on node 2 having
        /// run for the same board.
        /// </summary>
        SAdev spektrak = new SAdev();
        string DPSmainserialnumber;
        string DPSname;
        string DPSID;
        string addressID;
        /// <summary>
        /// Comma-terminated list of uploaded firmware paths, appended by UploadChip on each
        /// success, cleared by Start per board and printed by CreateLabel.
        /// </summary>
        string FWNAME;
        /// <summary>
        /// Comma-terminated list of firmware ids built like FWNAME; CreateLabel sends it to the
        /// server without its last comma.
        /// </summary>
        string FWID;
        /// <summary>
        /// Hex digits without the 0x prefix, set by SETRFAddress; the label adds 0x back.
        /// </summary>
        string RFaddress;

        /// <summary>
        /// Shared scratch for split server replies. Each server call overwrites it, so a reply must
        /// be read before the next call, including calls made inside helpers.
        /// </summary>
        string[] datafromserver;
        /// <summary>
        /// Shared scratch for one reply line split at semicolons, overwritten by FindFWs and
        /// SETRFAddress.
        /// </summary>
        string[] rozdelenaradka;

        /// <summary>
        /// Opened in the constructor with port and baud rate from settings, 8 data bits, no parity,
        /// one stop bit. All register access uses slave address 2 through the two Modbus helpers.
        /// </summary>
        modbus MODBUSMASTER = new modbus();
        /// <summary>
        /// One-element buffer shared by both Modbus helpers: reads land in values[0] and the masked
        /// write changes and sends the same element, so callers read values[0] straight after a
        /// call.
        /// </summary>
        ushort[] values = new ushort[1];

        /// <summary>
        /// Filled by the 5x channel-bandwidth measurement and later replaced by CreateSpectrogram's
        /// sweep, which is what reaches the server.
        /// </summary>
        float[] spectrogram = null;

        /// <summary>
        /// Level passed to the final upload as RDP=...; Start sets it to 0, 1 or 2 from product
        /// parameter 143.
        /// </summary>
        string RDP = "";

        /// <summary>
        /// CreateSpectrogram's sweep: centre 2.0125 GHz with span 3.975 GHz covers 2.0125 minus and
        /// plus 1.9875, that is 25 MHz to 4 GHz.
        /// </summary>
        double center = 2.0125E+9;
        double span = 3.975E+9;
        /// <summary>
        /// Resolution bandwidth of 100 kHz for that sweep; mode is sent to the server with the
        /// data.
        /// </summary>
        double RBW = 100000;
        string mode = "rx";

        /// <summary>
        /// Holds the last board reply read by the command helpers.
        /// </summary>
        string pom1 = "";

        /// <summary>
        /// Best point of the calibration search. calibrationfinal -1 and amplitude -200 stay until
        /// a carrier is found, and they carry over between boards except that each search resets
        /// calibrationfinal to -1.
        /// </summary>
        float frekvencefinal = 0;
        int calibrationfinal = -1;
        float amplitudefinal = -200;
    
        private delegate void BarCodeEnd();

        /// <summary>
        /// Opens the Modbus master and STLinkport once for the form's lifetime; Form_Closed closes
        /// both. Start runs later from Form_Load.
        /// </summary>
        public FormW1_W100()
        {
            InitializeComponent();
            
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
            OpenCommunicationwithmodule();

        }
        /// <summary>
        /// One round per board, run from Form_Load, so the whole session runs inside the Load
        /// handler on the UI thread and stays responsive only through Application.DoEvents. Each
        /// round resets state, reads product settings, powers the board, asks for a scan, waits for
        /// the fixture, runs Test, then acts on the answer to EndTest's dialog.
        /// </summary>
        private void Start()
        {
        // Declared before the label, so failed scans add up over all rounds of this Start call,
        // not per board; the third one closes the form.
        int RFcalcounter = 0;
          
        // Every round returns here, both after a failed scan and after choice 1 in EndTest's
        // dialog.
        RESTARTTEST:
            BtInfo.Visible = false;
            // Cleared per board so the label and server registration list only this board's
            // uploads.
            FWID = "";
            FWNAME = "";
            
            SERVER.CREATEPROTOCOLANDLOG(this.TbLog, this.TbProtokol);
            // Rechecks and greys every node each round, overriding the designer's check states,
            // because steps and ShowError uncheck nodes as they go.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);

            // Reads product parameter 143; only the first reply line is used to choose RDP.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id="+FormStart.moduleID+"&id_param=143", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Ochrana procesoru - parametr 143: "+datafromserver[0]);
            // Order matters: the read-and-write text also contains the read-only text, so it must
            // be tested before it. Text that matches neither falls back to 1.
            if (datafromserver[0].Contains("žádná"))
            {
                RDP = "0";
            }
            else
            if (datafromserver[0].Contains("proti vyčtení a zápisu"))
            {
                RDP = "2";
            }
            else
            if (datafromserver[0].Contains("proti vyčtení"))
            {
                RDP = "1";
            }
            else
            {
                RDP = "1";
            }


            // Powers CH1 first; register 10 is then written to 0, which the inline comment calls
            // bootloader off.
            StartTestRigol();
            //VYPNI BOOTLOADER
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xffff, 0x00);
            // Cleared so a previous board's code cannot carry over into DPSmainserialnumber if the
            // dialog sets nothing.
            FormStart.qrcode = null;
            FormQRCode formbc = new FormQRCode("Načti DPS");
            formbc.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // Logged left-padded with zeros to six characters, null as empty; the check below
            // treats empty, null and 000000 as no scan.
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));

            if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
            {
                RFcalcounter++;
                if (RFcalcounter < 3)
                {
                    goto RESTARTTEST;
                }
                else { this.Close(); return; }
                
            }
            else
            {
                // Sets the low four bits of register 5 to 0011 and keeps the rest, e.g. 0x1234
                // becomes 0x1233.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 5, 0x000F, 0x0003);
                
                
                // Non-modal prompt so the loop below can poll; it is closed by code, not by the
                // operator.
                FormWhatDoNext form4 = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray,"");
                form4.Show();
                ModbusReadFunction(MODBUSMASTER, 2, 22);
                // Polls register 22 every 500 ms until it reads 100 or less; there is no timeout,
                // so the loop waits until the board is in the fixture.
                while ( values[0]>100)
                {
                    ModbusReadFunction(MODBUSMASTER, 2, 22);
                    Application.DoEvents();
                    Thread.Sleep(500);
                    
                }
                form4.Close();
                Test();
            }
            // returnvalue here comes from the last FormWhatDoNext shown, which is EndTest's: 1
            // starts the next board, 2 and 3 close the form with different FormStart.work values,
            // 4 keeps the form open without a new round.
            if (FormStart.returnvalue == 1)
            {
                goto RESTARTTEST;
            }
            else if (FormStart.returnvalue == 2)
            {
                FormStart.work = "mechanical";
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

        }
        /// <summary>
        /// Runs checked steps in tree order 0 to 9, selecting each node so the tree shows progress.
        /// Node 10 has no branch; the protocol and log are sent by EndTest for every board. A step
        /// that calls ShowError unchecks all nodes, so later branches are skipped and only EndTest
        /// runs.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);           
            treeView1.SelectedNode = null;
            // Cleared per board so ShowError can show its dialog again.
            error = false;          
      
            //################################################
            if (treeView1.Nodes[0].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[0];
                //ZAPNI BOOTLOADER
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xffff, 0x20);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(1000);
                // FindFWs fills FormStart.FW, which UploadChip iterates; only node 0 calls it, so
                // nodes 1 and 8 use the list fetched here.
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                // U1a is matched against FW column 0; the pre-arguments include RDP=0 before
                // programming.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);
                System.Threading.Thread.Sleep(1000);
                // Power cycle, off 2 s and on 2 s; the text the board has sent by then must
                // contain RUN.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                System.Threading.Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(2000);
                string output5 = STLinkport.ReadExisting();
                if (output5.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
                else
                {
                    Writelog("Bootloader RUN - ERROR");
                    // An upload failure has already called ShowError inside UploadChip, so a
                    // missing RUN is the only failure this branch adds.
                    ShowError("Bootloader RUN - ERROR");
                }
            }
            //################################################
            if (treeView1.Nodes[1].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[1];
                Writelog("UploadChip FW - test");
                // Post-argument -Rst after programming; unlike node 0, a missing READY is only
                // logged and does not fail the board.
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                //po resetu bootloaderu je reset dphy od modulu cca 2s
                System.Threading.Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(2000);
                //test aplikace musí po restartu poslat READY
                string output6 = STLinkport.ReadExisting();
                if (output6.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    Writelog("Test aplication READY - ERROR");
                }
            }
            //################################################
            if (treeView1.Nodes[2].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];
                Writelog("SA44A init");
                // The only Connect call, so this branch opens the analyser for nodes 4 and 5; if
                // it fails, ShowError unchecks them anyway.
                if (!spektrak.Connect())
                {
                    ShowError("Not possible configure spectrum analyser!");

                }
                else
                {
                    Writelog("Spectrum analyser found: " +spektrak.DevInfo());
                    if (!spektrak.SAConfig())
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");

                    }
                    else
                    {
                        // TestRFCalibrate already colours the node and calls ShowError on failure,
                        // so the ShowError below only switches power off again because error is
                        // already set.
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
            //################################################           
            if (treeView1.Nodes[3].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];

                // Writes calibrationfinal found at node 2; on failure the helper has already
                // called ShowError.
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
            //################################################
            if (treeView1.Nodes[4].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[4];
                // TestRFChannelUsage returns false early on several checks without calling
                // ShowError, so this ShowError is what stops the test; the node turns gray here
                // rather than red.
                if (TestRFChannelUsage(treeView1.Nodes[4]))
                {
                treeView1.Nodes[4].Checked = false;
                treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                treeView1.Nodes[4].Checked = false;
                treeView1.Nodes[4].BackColor = Color.Gray;   
                ShowError("TestRFChannelUsage - ERROR");
                
                }
            }

            //################################################
            if (treeView1.Nodes[5].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                // The verdict comes from the server reply, not from a local limit; see
                // CreateSpectrogram.
                CreateSpectrogram(treeView1.Nodes[5]);
            }
            //################################################
            if (treeView1.Nodes[6].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                // Parses fixed character positions of the board's reply; see TestSensor.
                TestSensor(treeView1.Nodes[6]);
            }
            //################################################
            if (treeView1.Nodes[7].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                // SETRFAddress returns false without ShowError when the server gives no address or
                // the pairing fails, so ShowError is called here.
                if (SETRFAddress(treeView1.Nodes[7]))
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
                
            }
            //################################################
            if (treeView1.Nodes[8].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                Writelog("UploadChip FW - final");
                // Final image with option bytes BOR_LEV=1, IWDG_SW=0 and the RDP level chosen in
                // Start from parameter 143, then a reset.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP="+RDP+" -Rst", treeView1.Nodes[8]);
            }
            //################################################
            if (treeView1.Nodes[9].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[9];
                // Node 9 is still checked only if no step reached ShowError, which unchecks every
                // node, so registration and label printing happen only for boards whose failures,
                // if any, did not go through ShowError.
                CreateLabel(FormStart.moduleID, treeView1.Nodes[9]);
                treeView1.Refresh();
                Application.DoEvents();
            }


            // Always reached, pass or fail, since failed steps only uncheck nodes and never leave
            // Test early.
            EndTest();
            Application.DoEvents();
        }
        /// <summary>
        /// Runs for every board: uploads protocol and log with the error flag, switches the
        /// bootloader line and power off, closes the analyser, shows the result and asks how to go
        /// on. Start reads the answer from FormStart.returnvalue.
        /// </summary>
        private void EndTest()
        {
            // Sent before power off, so the uploaded log ends before the power lines written
            // below.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            //VYPNI BOOTLOADER
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xffff, 0x00);

            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Writelog("Power disconnected.");
            // Closed per board; node 2 of the next board connects again.
            spektrak.Close();
            if (!error)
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
                // Only failed boards send their log by e-mail.
                email.SEND(this.Name, TbLog.Text);

                    }
            FormWhatDoNext form4 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            form4.ShowDialog();
           
        }
        /// <summary>
        /// Registers the uploaded firmware against the board on the server and, when the server
        /// answers OK, offers to print a label.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            System.Windows.Forms.DialogResult vysledek;
            if (!error)
            {
                // Two pulses of 0x0F00 on register 13, 100 ms apart; ShowError uses three pulses
                // 200 ms apart, so the two outcomes differ.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000);
            }

            // FWID is sent without its trailing comma, e.g. 12,34, becomes 12,34; an empty FWID is
            // sent as it is.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Success is any first line containing OK; anything else is shown and logged as a
            // firmware assignment error.
            if (datafromserver[0].Contains("OK"))
                {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
             
               vysledek= MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
               if (vysledek == DialogResult.Yes)
               {
                   string Final = "Otestovano na: " + FormStart.kazetaNAME; ;
                    string Line2 = "PN: " + FormStart.moduleID;
                    // Removes two fixed folder prefixes from the paths in FWNAME so the label
                    // shows shorter names; FWNAME keeps its trailing comma.
                    string Line3 = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                    string Line4 = FormStart.uzivatelJmeno;
                    string Line5 = DateTime.Now.ToString();
                    string SN = DPSmainserialnumber;
                    string Line6 = DPSmainserialnumber;
                    // RFaddress holds hex digits only, so 0x is added back for the label.
                    string Line7 = "0x" + RFaddress;
                    string count = "1";
                    string print = FormStart.printerNAME;

                    PrintLabelviamng printlabelviamng = new PrintLabelviamng();
                    printlabelviamng.Print(Final, Line2, Line3, Line4, Line5, SN, Line6, Line7, count, print);
                    node.BackColor = Color.LightGreen;
                }
                else
               {
                    node.BackColor = Color.LightGray;
                }
                }
            else
                {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0],"Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
            // Unchecked on both outcomes; on a server error the node colour is left as it was.
            node.Checked = false;
        }
        /// <summary>
        /// Switches CH1 off on every call, but the rest runs only for the first error of a board:
        /// alarm pulses, a dialog offering an error label or the defect list, a protocol entry,
        /// unchecking all nodes so Test skips what is left, and setting error. Later calls for the
        /// same board only cut power.
        /// </summary>
        private void ShowError(string chyba)
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");

            if (!error)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000);




                FormWhatDoNext form4 = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                form4.ShowDialog();
                // Choice 1 prints an error label, 4 opens the defect list, 2 and 3 do nothing
                // more.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // The label has two text lines of 60 and 70 characters; padding to 130
                        // keeps both Substring calls in range. A 20-character message fills
                        // LINE1's first 20 and leaves LINE2 blank, and text past 130 characters is
                        // not printed.
                        chyba = chyba.PadRight(130, ' ');
                        String KO = "ERROR: ";
                        String LINE1 = chyba.Substring(0, 60);
                        String LINE2 = chyba.Substring(60, 70);
                        String USER = FormStart.uzivatelJmeno;
                        String DATE = DateTime.Now.ToString();
                        String SN = DPSmainserialnumber;
                        String Line6 = DPSmainserialnumber;
                        String STATUS = "ERROR";
                        String count = "1";
                        String print = FormStart.printerNAME;

                        PrintLabelviamng printlabelviamng = new PrintLabelviamng();
                        printlabelviamng.Print(KO, LINE1, LINE2, USER, DATE, SN, Line6, STATUS, count, print);
                        break;
                    case 2:
                        break;
                    case 3:
                        break;
                    case 4:
                        AT.FormShowDefects form5 = new AT.FormShowDefects();
                        form5.ShowDialog();
                        break;
                }



                // After choice 1, chyba carries the padding added above into the protocol line.
                Writeprotocol("TEST", " ERROR: " + chyba,"");
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }

        }
        /// <summary>
        /// Fills FormStart.FW with one row per non-empty reply line for the product. Row columns: 0
        /// from field 4, matched by UploadChip against designations such as U1a; 1 from field 3,
        /// matched against processor types; 2 from field 2 with slashes turned into backslashes,
        /// the path kept in FWNAME; 3 from field 0, the id kept in FWID.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line is blanked so it is never taken as a firmware row.
            datafromserver[0] = "";
            int i = 0;
            // Sized from the count of non-empty lines, which the loop also skips, so i stays
            // within the rows; each kept line needs at least seven semicolon-separated fields.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
                    foreach (var item in datafromserver)
                    {
                        if (item != "")
                        {
                            rozdelenaradka = item.Split(';');
                            //      id_nahravaneho_chipu + ";" + fw_podkategorie + ";" + fw_adresa + ";" + id_entity + ";" + fw_hierarchie + ";" + vyrobekID + ";" + modulname
                            FormStart.FW[i, 0] = rozdelenaradka[4];
                            FormStart.FW[i, 1] = rozdelenaradka[3];
                            FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                            FormStart.FW[i, 3] = rozdelenaradka[0];
                            
                            // Overwritten per row, so DPSname and DPSID come from the last row;
                            // UploadChip sends DPSID and the label prints DPSname.
                            DPSname = rozdelenaradka[6];
                            DPSID = rozdelenaradka[5];
                            Writelog("Nalezený FW #" + i);
                            i++;
                        }
                    }

        }
        /// <summary>
        /// Uploads the first FormStart.FW row whose column 1 contains a known processor type and
        /// whose column 0 contains the designation. Column 1 of the processor table names the
        /// upload method, called by reflection after the server confirms the board may be
        /// programmed; the first success records the firmware and returns. A failed upload or a
        /// generic server error moves on to further matching rows.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int y = 0; y < FormStart.PROCESORTYPE.GetLength(0); y++)
                    {
                      // Contains rather than equality, so a processor type that is part of another
                      // name matches both; rows are tried in table order.
                      if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[y, 0]))
                      {
                          if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                          {
                              //*******************UPLOAD FW******************
                                string fe = FormStart.PROCESORTYPE[y, 1];
                                // Returns without ShowError, so error stays false and the node
                                // stays checked and grey.
                                if (fe=="")
                                    {
                                    MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                    return;
                                }


                              
                              // Without a scanned code, the server check and upload are skipped
                              // for this row and the search ends in the not-found ShowError after
                              // the loops.
                              if (FormStart.qrcode != ""& FormStart.qrcode != null)
                              {
                                  datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");   
                                    // Reply codes: 1, 4 and 5 stop with a database message; 2 and
                                    // 3 ask whether to release the board and reach the upload only
                                    // if the release answers OK; any other error code ends the
                                    // processor loop; every other reply goes on to the upload.
                                    if (datafromserver[0].Contains("error;1"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;","") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        
                                        return;
                                    }
                                    else if (datafromserver[0].Contains("error;2"))
                                    {
                                        System.Windows.Forms.DialogResult odpoved= MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        
                                        if (odpoved==DialogResult.Yes)
                                        {
                                            
                                            string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                            
                                            if (uvolneni[0].Contains("OK"))
                                            {
                                            }
                                            else
                                            {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n"+ uvolneni[0]);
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
                                        System.Windows.Forms.DialogResult odpoved = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);

                                        if (odpoved == DialogResult.Yes)
                                            {
                                                
                                                string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID,"").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                                Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;",""), "ERROR");
                                                if (uvolneni[0].Contains("OK"))
                                                {
                                                }
                                                else
                                                {
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0]);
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
                                        
                                        // Ends only the processor loop; the outer loop tries the
                                        // next firmware row, with the board already marked failed
                                        // by ShowError.
                                        break;
                                    }
                                    else if (datafromserver[0] == "OK;" + FormStart.qrcode)
                                    {
                                        
                                    }

                                    // GetMethod with a name alone finds public methods only, so
                                    // each method named in the processor table must be public,
                                    // take three strings and return an int, as UploadSTlink does;
                                    // 1 means success.
                                    Type t = this.GetType();
                                    System.Reflection.MethodInfo methodFW = t.GetMethod(fe);                                
                                   int fwupload= (int)methodFW.Invoke(this, new object[] { oznaceninaDPS , preargs, postargs });
                                    if (fwupload==1)
                                    {
                                        Writeprotocol("FW ", FormStart.FW[i, 2].ToString(), "OK");
                                        // Trailing commas are kept here; CreateLabel removes the
                                        // last one from FWID.
                                        FWID = FWID + FormStart.FW[i, 3] + ",";
                                        FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                        node.BackColor = Color.LightGreen;
                                        node.Checked = false;
                                        return;
                                    }
                                else
                                    {
                                        // No return: the loops go on with further matching rows,
                                        // but error is already set, so the final not-found
                                        // ShowError only cuts power.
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
        /// Reflection target for UploadChip. STLINK picks the firmware for the designation into
        /// lastfirmware; the file is copied into a fixed local temp folder, uploaded with the given
        /// pre- and post-arguments, the temp folder is deleted, and exit code 0 maps to 1, anything
        /// else to 0.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            STLINK UPLOAD = new STLINK();
            UPLOAD.FoundFW(oznaceniprocesoru);
            string foldername = Path.GetDirectoryName(UPLOAD.lastfirmware);
            System.IO.File.Copy(UPLOAD.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(UPLOAD.lastfirmware), true);
            Writelog(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(UPLOAD.lastfirmware)+" "+preargs+" "+postargs);

            UPLOAD.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(UPLOAD.lastfirmware), preargs, postargs);
            UPLOAD.DeleteTempFolder();

            if (UPLOAD.exitcode == 0)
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
        /// The whole session runs inside this handler, so Load returns only when Start ends.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();
        }
        /// <summary>
        /// Connects on TCP port 5555 and checks the *IDN? reply, then sets CH1 to 1 A and 3 V and
        /// turns it on, with 100 ms between commands and 2 s for the board to power up. If the
        /// identity does not match, only a message is shown and the run goes on without these
        /// settings.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected!");
                RIGOLDP832A.writeLine(":INST CH1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 3");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(100);
                Writelog("Power source mode:CH1,3V,1A,ON");
                System.Threading.Thread.Sleep(2000);     // napájení do CPU 

            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                System.Windows.Forms.MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }



        }
        /// <summary>
        /// Closes the Modbus master, STLinkport and analyser, then sets current and voltage to zero
        /// on CH1 and CH2 and returns the supply to front-panel control with :SYST:LOC before
        /// closing its connection.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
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
        private void CreateProtokol() {
            
            // Replaces the whole protocol text with a header, then adds the user line.
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno,"");
        }
        //_________________________________________________OTEVRENI VELKEHO OBRAZKU
        private void OpenPictures(object sender, EventArgs e)
        {
            // Click handler for pictures: opens the clicked PictureBox's ImageLocation with the
            // shell's default program; any other sender is ignored.
            var pb = sender as PictureBox;
            if (pb != null)
            {
                Process.Start(pb.ImageLocation);
            }
        }
        private void Writelog(string message)
        {
            // CR and LF become spaces so each entry, including raw board replies, stays on one
            // time-stamped line; DoEvents lets the log repaint during long blocking steps.
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString()+": "+message+ "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string popisfunkce = fce + ": " + message;
            // Pads fce and message to 60 characters so the Status column lines up, e.g. CAL: x is
            // 6 characters and gets 54 spaces; longer text is not cut and pushes the column right.
            int numberofspaces = 60 - popisfunkce.Length;
            string messagewithspaces = popisfunkce;
            for (int i = 0; i < numberofspaces; i++)
            {
                messagewithspaces = messagewithspaces + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + messagewithspaces + "|" + Status + "|\r\n");
            Application.DoEvents();
        }
        private void TbLog_Click(object sender, EventArgs e)
        {
            // Moves splitContainer6's splitter to 700 pixels, widening the log on the left.
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }
        private void TbProtokol_Click(object sender, EventArgs e)
        {
            // Moves the splitter to 100 pixels, widening the protocol on the right.
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }
        private void OpenCommunicationwithmodule()
        {

            // Both branches apply 115200 baud, 8N1 and 250 ms timeouts; an open port is closed
            // first because PortName cannot be changed while it is open.
            if (!STLinkport.IsOpen)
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
        //TEST ############################RF CALIBATION####################################
        private bool TestRFCalibrate(TreeNode node)
        {
            // Searches the calibration value in 0..63 that puts the carrier nearest 867.95 MHz,
            // starting at 20 and stepping by the measured error divided by 1500 Hz. The search
            // stops when the error stops shrinking, after 32 steps, or when the value leaves the
            // range; the board passes when the best error is under 2 kHz.
            float frequenceactual=0;
            float levelactual=0;
            // Holds the best absolute error so far, starting at 10 MHz; a step must beat it to be
            // kept. Failure paths set it to 1 MHz or more so the final check fails.
            float frequenceallow = 10000000; //10MHz
            string respond = function_UCA(UCA_FC.SetRFNosna, "1"); ;
            // The expected reply is the echoed command plus the answer on two lines; anything else
            // skips the search and leaves 10 MHz, so the board fails.
            if (respond != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + respond);
            }
            else
            {
                int steps = 0;
                int calaprox = 20;
                float firstdif = +2000000;
                float absdif = 1000000;
                

                calibrationfinal = -1;
                for (steps = 0; steps < 32; steps++)
                {
                    Writelog("");
                    function_UCA(UCA_FC.SetRFCal, calaprox.ToString());
                    System.Threading.Thread.Sleep(400);
                    // Up to three peak reads 400 ms after setting the value; a level still below
                    // -90 dBm counts as no carrier and fails the search.
                    int cnt = 3;
                    // hledání kterýkoli vrchol
                    do
                    {
                        if (cnt-- > 0)      // max 3 cykly, pokud se vrchol nenajde může být mimo frekvenci
                            spektrak.saGetMax(ref frequenceactual, ref levelactual);
                        else break;
                    } while (levelactual < -90);
                    if (levelactual < -90)
                    {
                        Writelog("No carrier found");
                        frequenceallow = 1000000;       // chyba dialog ukončit test
                        break;
                    }
                    // Signed error: positive when the carrier is above 867.95 MHz.
                    firstdif = frequenceactual - 867950000;
                    absdif=firstdif; if (absdif < 0) absdif = -absdif;
                        Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", calaprox, frequenceactual / 1000000, levelactual, firstdif));
                        // A value is kept only while the absolute error falls; the first step that
                        // does not improve ends the search with the best one recorded, and the
                        // board holds that last value until TestWriteRFcalibration writes the best
                        // one.
                        if (absdif < frequenceallow)
                        {
                           
                            frequenceallow = absdif;
                            calibrationfinal = calaprox;
                            frekvencefinal = frequenceactual;
                            amplitudefinal = levelactual;
                        }
                        else
                        {
                            Writelog("Calibration finished");
                            break;
                        }

                    // Step size, e.g. 867,980,000 Hz gives an error of 30,000 and a step of
                    // 30000/1500 = 20, so 20 becomes 40. Errors of 3000 Hz or less step by one; a
                    // positive error raises the value, a negative or zero one lowers it.
                    absdif = absdif / 1500;
                    if (firstdif > 0)
                    {
                        if (absdif > 2)
                            calaprox = calaprox + (int)absdif;
                        else calaprox = calaprox + 1;

                        // Leaving 0..63 ends the search with a failing frequenceallow.
                        if (calaprox > 63)
                        {
                            frequenceallow = 100000000;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                       
                    }
                    else                                    // cal minus
                    {
                        if (absdif > 2)
                            calaprox = calaprox - (int)absdif;
                        else calaprox = calaprox - 1;

                        if (calaprox < 0)
                        {
                            frequenceallow = 10000000;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }
                }
                
                // Logs steps+1 from the loop index where the loop ended.
                Writelog("Aproximation steps: -----------" + (steps+1)+ "-----------");
                Writelog("Frequency  : " + (frekvencefinal / 1000000).ToString("N6") + " MHz");
                Writelog("Calibration: " + calibrationfinal);
                Writelog("Level      : " + amplitudefinal.ToString("N1") + "dBm");
            }

            // The carrier is switched off on every path, failed searches included; a wrong reply
            // is only logged.
            respond = function_UCA(UCA_FC.SetRFNosna, "0");
            string odpoved = "N0\r\nN 0\r\n";
            if (respond != odpoved)
            {
                Writelog("ERROR command N0");
            }

            // Pass when the best absolute error is below 2000 Hz.
            if (frequenceallow < 2000)
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, (frekvencefinal / 1000000), amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, (frekvencefinal / 1000000), amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                FormWhatDoNext form4 = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray,"");
                form4.ShowDialog();
                
                return false;
            }

        }
        /// <summary>
        /// Maps each UCA_FC command to its helper; every enum member has a case, so the default
        /// only answers values cast from outside the enum. Helpers return the raw reply, a
        /// shortened reply or a fixed text.
        /// </summary>
        private string function_UCA(UCA_FC funkce, string data = "")
        {
            
            switch (funkce)
            {
                case UCA_FC.Connect:
                    return spustMaster(data);
                        
                case UCA_FC.Close:
                    return MasterClose();

                case UCA_FC.ReadRegister:
                    return ReadRegister( data);
                    
                case UCA_FC.WriteRegister:
                    return WriteRegister( data);
                    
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
            // Pattern shared by the command helpers: drain stray input, send the command line,
            // read the reply. This one, ReadRFCal and ReadSN drop the reply's first two
            // characters; a reply shorter than two is returned as it is.
            Read_UCA_buffer();
            Write_UCA("R " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else return pom1.Substring(2);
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
            else return pom1.Substring(2);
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
            else return pom1.Substring(2);
        }
        private string WriteRFCal(string data)
        {
            Read_UCA_buffer();
            // The value follows the letter directly, e.g. 25 is sent as C25;
            // TestWriteRFcalibration checks the two-line reply.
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

        private string ReadValue()
        {

            Read_UCA_buffer();
            Write_UCA("A");
            // Waits 1.5 s, the longest here, before reading the measurement line that TestSensor
            // parses by position.
            Thread.Sleep(1500);
            pom1 = Read_UCA();
            return pom1;
        }

        private string SetRFRx(string data)
        {
            Read_UCA_buffer();
            // Only 1 and 0 are sent; any other input returns error input value without writing,
            // after the buffer has already been drained.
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
            else if(data=="0")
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
            {
                return pom1;
            }
            else return pom1.Substring(2);
        }
        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            Thread.Sleep(200);
           return Read_UCA();
        }

        private string Reset()
        {
            Read_UCA_buffer();
            Write_UCA("B 1");
            // Returns a fixed text without reading a reply; SetLCD and ClearLCD do the same.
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
        /// <summary>
        /// Reads whatever arrived before a command and logs it as unexpected, so the next Read_UCA
        /// sees only the reply to that command; callers ignore the return value.
        /// </summary>
        private string Read_UCA_buffer()
        {
            string pomocna = "";
            pomocna = Read_UCA();
            if (pomocna != "")
            {
                Writelog("Error bad text: \"" + pomocna+"\"");
            }
            else
            {
                pomocna = "";
            }
            return pomocna;
        }
        /// <summary>
        /// Sends the command with CRLF and returns it; a closed port sends nothing and returns
        /// empty text.
        /// </summary>
        private string Write_UCA(string data)
        {
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            else
            {
                STLinkport.Write(data + "\r\n");
                Writelog("Write: \"" + data + "\"");
                this.Refresh();
                return data;
            }

        }
        /// <summary>
        /// ReadExisting takes what is buffered without waiting, so callers sleep before calling it.
        /// The reply is cut at the first space followed by CRLF; otherwise all buffered lines are
        /// kept, which is why expected replies such as N1 then N 1 span two lines.
        /// </summary>
        private string Read_UCA()
        {
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            else
            {
                string dataP;
                dataP = STLinkport.ReadExisting();
                Writelog("Read: \"" + dataP + "\"");
                int i = dataP.IndexOf(" \r\n");
                if (i > -1) dataP = dataP.Substring(0, i);

                return dataP;
            }

        }
        //MASTER#################
        private string spustMaster(string com)
        {
            // WriteBufferSize can only be set while the port is closed, so settings come before
            // Open; the Close before Open has no effect on a closed port. Buffers are discarded
            // and drained so the first command starts clean; the result is 1 or 0 as text.
            if (!STLinkport.IsOpen)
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
            else
            {
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();
                STLinkport.Open();
                return "1";
            }
        }

        private string MasterClose()
        {
            try
            {
                // Returns 1 as text on success and 0 when Close throws.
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
            //zapíšu kalibraci co je aktualni
            string cal = calibrationfinal.ToString();
            // Writes the value kept by TestRFCalibrate, e.g. 25 is sent as C25 and the board must
            // answer exactly C25, CRLF, C 25, CRLF.
            string respond = function_UCA(UCA_FC.WriteRFCal, cal);
            string odpoved = "C" + cal + "\r\nC " + cal + "\r\n";
            Writelog("Požadovaná odpověď: " + odpoved + ", vyčtená odpoveď: " + respond);

            //Porovnám co jsem zapsal a co jsem přečetl
            if (respond != odpoved)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext form4 = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray,"");
                form4.ShowDialog();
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

        private bool TestRFChannelUsage(TreeNode node)
        {
            // With modulation on, checks levels beside the channel at 1x, 2x and 5x channel
            // bandwidth relative to the centre peak, then transmit emissions above 1 GHz; then
            // with receive on, checks emissions below and above 1 GHz. Limits: adjacent levels
            // under -30, -36 and -36 dB relative; transmit above 1 GHz under -30 dBm; receive
            // under -57 dBm below and -47 dBm above 1 GHz.
            float FrequenceMax = 0;              //mereny max
            float LevelMax = 0;                  //mereny max
            float FrequenceMaxLo = 0;              //mereny max
            float LevelMaxLo = 0;                  //mereny max           
            float FrequenceMaxCenter = 0;          //mereny max
            float LevelMaxCenter = 0;              //mereny max
            float FrequenceMaxHi = 0;             //mereny max
            float LevelMaxHi = 0;                 //mereny max 

            string respond = function_UCA(UCA_FC.SetRFModulation, "1"); ;
                if (respond != "X1\r\nX 1\r\n")
                {
                    Writelog("Invalid response on Modulation ON, resp: " + respond);
                    return false;
                }
                else
                {
                //Nastavení SA přímo ve funkci
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref FrequenceMaxLo, ref LevelMaxLo, ref FrequenceMaxCenter, ref LevelMaxCenter, ref FrequenceMaxHi, ref LevelMaxHi);
                Writelog(string.Format("chb 1: ", new object[0]));
                Writelog("Frequency Max Lo      : " + (FrequenceMaxLo / 1000000).ToString("N6") + " MHz");
                Writelog("Level Lo              : " + (LevelMaxLo).ToString("N1") + "dBm");
                Writelog("Level Lo Rel          : " + (LevelMaxLo - LevelMaxCenter).ToString("N1") + "dBm");
                Writelog("Frequency Max Center  : " + (FrequenceMaxCenter / 1000000).ToString("N6") + " MHz");
                Writelog("Level Center          : " + (LevelMaxCenter).ToString("N1") + "dBm");
                Writelog("Frequency Max Hi      : " + (FrequenceMaxHi / 1000000).ToString("N6") + " MHz");
                Writelog("Level Hi              : " + (LevelMaxHi).ToString("N1") + "dBm");
                Writelog("Level Hi Rel          : " + (LevelMaxHi - LevelMaxCenter).ToString("N1") + "dBm");
                // Both sides must pass; e.g. centre -10 dBm and Lo -45 dBm give -35, which passes
                // here but would fail the 2x limit of -36.
                if (LevelMaxHi - LevelMaxCenter < -30 && LevelMaxLo - LevelMaxCenter < -30)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (LevelMaxLo - LevelMaxCenter), (LevelMaxHi - LevelMaxCenter)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (LevelMaxLo - LevelMaxCenter), (LevelMaxHi - LevelMaxCenter)), "ERROR");
                    return false;
                }

                //Nastavení SA přímo ve funkci
                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref FrequenceMaxLo, ref LevelMaxLo, ref FrequenceMaxCenter, ref LevelMaxCenter, ref FrequenceMaxHi, ref LevelMaxHi);
                Writelog(string.Format("chb 2: ", new object[0]));
                Writelog("Frequency Max Lo      : " + (FrequenceMaxLo / 1000000).ToString("N6") + " MHz");
                Writelog("Level Lo              : " + (LevelMaxLo).ToString("N1") + "dBm");
                Writelog("Level Lo Rel          : " + (LevelMaxLo - LevelMaxCenter).ToString("N1") + "dBm");
                Writelog("Frequency Max Center  : " + (FrequenceMaxCenter / 1000000).ToString("N6") + " MHz");
                Writelog("Level Center          : " + (LevelMaxCenter).ToString("N1") + "dBm");
                Writelog("Frequency Max Hi      : " + (FrequenceMaxHi / 1000000).ToString("N6") + " MHz");
                Writelog("Level Hi              : " + (LevelMaxHi).ToString("N1") + "dBm");
                Writelog("Level Hi Rel          : " + (LevelMaxHi - LevelMaxCenter).ToString("N1") + "dBm");
                if (LevelMaxHi - LevelMaxCenter < -36 && LevelMaxLo - LevelMaxCenter < -36)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (LevelMaxLo - LevelMaxCenter), (LevelMaxHi - LevelMaxCenter)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (LevelMaxLo - LevelMaxCenter), (LevelMaxHi - LevelMaxCenter)), "ERROR");
                    return false;
                }

                //Nastavení SA přímo ve funkci
                spektrak.SAConfig5chBW();
                // This measurement also fills the spectrogram field.
                spektrak.saGetMax5ChBW(ref FrequenceMaxLo, ref LevelMaxLo, ref FrequenceMaxCenter, ref LevelMaxCenter, ref FrequenceMaxHi, ref LevelMaxHi, ref spectrogram);
                Writelog(string.Format("chb 5: ", new object[0]));
                Writelog("Frequency Max Lo      : " + (FrequenceMaxLo / 1000000).ToString("N6") + " MHz");
                Writelog("Level Lo              : " + (LevelMaxLo).ToString("N1") + "dBm");
                Writelog("Level Lo Rel          : " + (LevelMaxLo - LevelMaxCenter).ToString("N1") + "dBm");
                Writelog("Frequency Max Center  : " + (FrequenceMaxCenter / 1000000).ToString("N6") + " MHz");
                Writelog("Level Center          : " + (LevelMaxCenter).ToString("N1") + "dBm");
                Writelog("Frequency Max Hi      : " + (FrequenceMaxHi / 1000000).ToString("N6") + " MHz");
                Writelog("Level Hi              : " + (LevelMaxHi).ToString("N1") + "dBm");
                Writelog("Level Hi Rel          : " + (LevelMaxHi - LevelMaxCenter).ToString("N1") + "dBm");
                if (LevelMaxHi - LevelMaxCenter < -36 && LevelMaxLo - LevelMaxCenter < -36)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (LevelMaxLo - LevelMaxCenter), (LevelMaxHi - LevelMaxCenter)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (LevelMaxLo - LevelMaxCenter), (LevelMaxHi - LevelMaxCenter)), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return false;
                }

                // *****************NASTAVENÍ SA NAD 1 GHz PŘI VYSÍLÁNÍ*****************************
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref FrequenceMax, ref LevelMax);
                Writelog(string.Format("emission > 1 GHz: ", new object[0]));
                Writelog("Frequency Max         : " + (FrequenceMax / 1000000).ToString("N6") + " MHz");
                Writelog("Level                 : " + (LevelMax).ToString("N1") + "dBm");
                if (LevelMax < -30)
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", FrequenceMax / 1000000, LevelMax), "OK");
                }
                else
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", FrequenceMax / 1000000, LevelMax), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext form4 = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    form4.ShowDialog();
                    return false;
                }
                }
                
                // Modulation is switched off before the receive checks; a wrong reply is only
                // logged.
                respond = function_UCA(UCA_FC.SetRFModulation, "0");
                string odpoved = "X0\r\nX 0\r\n";
                if (respond != odpoved)
                {
                    Writelog("ERROR command X0");
                }
            
            respond = function_UCA(UCA_FC.SetRFRx, "1");
                if (respond != "F1\r\nF 1\r\n")
                {
                    Writelog("Invalid response on Rx ON, resp: " + respond);
                    return false;
                }
                else
                {
                    //Nastavení SA přímo ve funkci
                    spektrak.SAConfigEmissionLB();
                    spektrak.saGetMaxEmissionLB(ref FrequenceMax, ref LevelMax);
                    Writelog(string.Format("emission < 1 GHz: ", new object[0]));
                    Writelog("Frequency Max         : " + (FrequenceMax / 1000000).ToString("N6") + " MHz");
                    Writelog("Level                 : " + (LevelMax).ToString("N1") + "dBm");
                    if (LevelMax < -57)
                    {
                        Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", FrequenceMax / 1000000, LevelMax), "OK");
                    }
                    else
                    {
                        Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", FrequenceMax / 1000000, LevelMax), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Rx Emission Error");
                        FormWhatDoNext form4 = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        form4.ShowDialog();
                        return false;
                    }
                // *****************NASTAVENÍ SA NAD 1 GHz*****************************
                spektrak.SAConfigEmissionHB();
                    spektrak.saGetMaxEmissionHB(ref FrequenceMax, ref LevelMax);
                    Writelog(string.Format("emission > 1 GHz: ", new object[0]));
                    Writelog("Frequency Max         : " + (FrequenceMax / 1000000).ToString("N6") + " MHz");
                    Writelog("Level                 : " + (LevelMax).ToString("N1") + "dBm");
                    if (LevelMax < -47)
                    {
                        Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", FrequenceMax / 1000000, LevelMax), "OK");
                    }
                    else
                    {
                        Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", FrequenceMax / 1000000, LevelMax), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Rx Emission Error");
                        FormWhatDoNext form4 = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        form4.ShowDialog();
                        return false;
                    }
                }
                // Buffered board output from the measurements is read and dropped without logging.
                string unplannedtext = STLinkport.ReadExisting();
                // *****************RESET RX****************************
                respond = function_UCA(UCA_FC.SetRFRx, "0");
                odpoved = "F0\r\nF 0\r\n";


                if (respond != odpoved)
                {
                    Writelog("ERROR command F0");
                    }
                else
                {
                    Writelog("Ukončení měření emisí.");
                }
                node.BackColor = Color.LightGreen;
                    node.Checked = false;

            return true;

        }
        private void TestSensor(TreeNode node)
        {

            // Reads one measurement line and takes voltage, temperature and humidity from fixed
            // positions 17 (4 characters), 36 (5) and 47 (5); a shorter reply throws
            // ArgumentOutOfRangeException.
            String TestData;
            TestData = function_UCA(UCA_FC.ReadValue, "");
            Writelog("Vyčtená odpoveď   : " + TestData);

            string u = TestData.Substring(17, 4);
            string t = TestData.Substring(36, 5);
            string v = TestData.Substring(47, 5);

            Writelog("Napětí modulu: " + u);
            Writelog("Teplota sensoru: " + t);
            Writelog("vlhkost sensoru: " + v);

            double T_SEN = Convert.ToDouble(t.Replace(".", ","));
            double RH_SEN = Convert.ToDouble(v.Replace(".", ","));

            // Exclusive window: temperature between 20 and 35, humidity between 20 and 95; exactly
            // 20 fails.
            if (T_SEN > 20 & T_SEN < 35 & RH_SEN > 20 & RH_SEN < 95)
            {
                Writelog("Měření sensoru OK.");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Měření sensoru ERROR.");
                ShowError("Měření sensoru ERROR.");
                node.BackColor = Color.Red;
            }
            node.Checked = false;

        }
        //MODBUSMASTER##############################
        private void ModbusReadFunction(modbus MODBUS, byte address, ushort register)
        {
            // Register numbers are 1-based and sent as address register minus 1, reading one
            // register with function code 3 into values[0].
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
        }    

        /// <summary>
        /// Read-modify-write of one register: new = (old AND NOT mask) OR setvalue, e.g. old
        /// 0x1234, mask 0x000F, set 0x0003 gives 0x1233. With mask 0xFFFF the old value is fully
        /// replaced, so a failed read is only logged and the write still goes out; with a narrower
        /// mask a failed read stops before writing.
        /// </summary>
        private void ModbusMaskWriteFunction(modbus MODBUS, byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] = (ushort)(values[0] & ~mask);
            values[0] = (ushort)(values[0] | setvalue);

            if (MODBUS.readerror) { Writelog(MODBUS.modbusStatus); if (mask != 0xffff) return; }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                Writelog(MODBUS.modbusStatus);
            }

        }
        //#################################################

        private bool SETRFAddress(TreeNode node)

        {
            
            // Gets an address from the server as OK;0x..., writes its decimal form to the board
            // with WriteSN, then pairs it with the board's serial on the server. E.g. 0x1A2B is
            // kept as 1A2B and sent as S6699.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku="+FormStart.moduleID+"&vyrobni_cislo_dps="+DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');

            if (rozdelenaradka[0].Contains("OK"))
            {
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                
                // Convert.ToInt32 with base 16 accepts the 0x prefix, so the raw field is parsed
                // as it came.
                string DECRFaddress = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                
                Writelog("Get RFaddres : " + RFaddress);
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();
                string respond = function_UCA(UCA_FC.WriteSN, DECRFaddress);

                string odpoved = DECRFaddress;
                Writelog("Požadovaná odpověď: " + odpoved);
                Writelog("Vyčtená odpoveď   : " + respond);

                // Contains, so the reply may hold the echo and other text around the decimal
                // value.
                if (respond.Contains(odpoved))
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps="+DPSmainserialnumber+"&rf-addr=0x"+RFaddress,"").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    if (rozdelenaradka[0].Contains("OK"))
                    {
                        
                        Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                        return true;
                    }
                    else
                    {
                        Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                        Writelog(rozdelenaradka[0]);
                        Writelog(rozdelenaradka[1]);
                        return false;
                    }
                }
                else
                {

                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext form4 = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    form4.ShowDialog();
                    return false;
                }
            }
            else {  Writelog("RFaddres not generated.");return false; }
            

        
        }
        private void CreateSpectrogram(TreeNode node)
        {
            // Sweeps 25 MHz to 4 GHz, sends the points joined by newlines with the sweep settings
            // and mode, and leaves the verdict to the server: a reply containing OK passes. The
            // node is unchecked first, so it is unchecked on every outcome.
            Writelog("Vytváření spektrogramu...");
            node.Checked = false;

            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
                string returnvalue = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join(("\n"), spectrogram), center, span, RBW, mode);
                if (returnvalue.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + returnvalue);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", returnvalue);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + returnvalue);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", returnvalue);
                    ShowError("Vyhodnocení spektrogramu " + returnvalue);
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
        /// Command set for function_UCA; each member has exactly one case there.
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
            SetRFModulation,
        }
	}
}
