/*
 * Runs a production test of one iPLC unit after another from a WinForms window. The form's Load
 * handler enters Start, which reads product settings from a server, has the operator scan the
 * board serial numbers and then runs Test, whose steps run in a fixed order, each only while its
 * tree node is still checked. The steps drive a SCPI bench power supply over LAN and reach the
 * module by ping, FTP, serial port and external helper programs whose result is read from the
 * clipboard; the operator answers yes/no checks. The steps share the error flag, moduleip,
 * filelist, macaddress and the serial fields. Each step colours its node and writes aligned lines
 * to the protocol box and timestamped lines to the log box.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using scpioverlan;

namespace AutoTester3
{
    public partial class FormE1_IPLC201 : Form
    {
        #region promenne
        /// <summary>
        /// Failure flag for the current unit. It is cleared when Test starts and set by both
        /// ShowError overloads. FTP helpers also set it, and some clear it, so DeleteFiles,
        /// UploadTestFiles and UploadFinalFiles save it on entry and OR it back on exit; that keeps
        /// an earlier failure from being wiped by a later FTP success.
        /// </summary>
        bool error = false;
        string DPSmainserialnumber;
        string DPSplcserialnumber;
        string DPSledserialnumber;
        /// <summary>
        /// Set by FindPeriferie. When true, a third board (display or LED board) is scanned,
        /// checked for suitability and duplicates, and gets its own protocol and log upload in
        /// FinalTest.
        /// </summary>
        bool LCD_displej;
        /// <summary>
        /// Last server reply, split into lines on CRLF or LF; FindPeriferie and EvidenceMAC read
        /// only its first line.
        /// </summary>
        string[] datafromserver;
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// SCPI connection to the bench power supply. Every command is sent with writeLine, and
        /// queries read one reply with readLine, so each query must be followed by exactly one
        /// read.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        ushort[] values = new ushort[1];

        /// <summary>
        /// Filled only by FTPGetFileList on a successful listing. When a listing fails, the list
        /// from the previous successful listing stays here and is used by the next delete loop.
        /// </summary>
        string[] filelist = null;
        /// <summary>
        /// Address used to build every FTP URI. FindmoduleIP fills it from the clipboard, and
        /// FinalTest replaces it with the configured iPLCIP before the final upload.
        /// </summary>
        string moduleip = "";
        string macaddress = "";

        /// <summary>
        /// Last power reading in watts. It keeps its value between units, so a failed parse logs
        /// the previous reading.
        /// </summary>
        double minpower = 0;
        /// <summary>
        /// Result code of testcom: 1 to 4 for a matched pattern, 5 for a port or read failure.
        /// </summary>
        int com1 = 0;
        #endregion

        private delegate void BarCodeEnd();

        #region Main Test
        public FormE1_IPLC201()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Session loop. The TestStart label is jumped back to for a rescan or for the next unit,
        /// so everything up to the scans is redone per unit. The loop ends when Test returns false,
        /// or when the form is closed after too many bad scans.
        /// </summary>
        private void Start()
        {
            // Set once per session, outside the loop. FinalTest sets it to false when the operator
            // declines a label, so the label question is not asked again for later units in this
            // session.
            FormStart.printOKlabel = true;
            int testcounter = 0;
            // testcounter is local to Start and never reset here, so its three retries are shared
            // by every unit in the session, not counted per unit.
            TestStart:
            FindPeriferie(FormStart.moduleID);
            createprotokol();
            // Every step is re-enabled and greyed at the start of each pass; Test later resets the
            // colour to transparent.
            foreach (TreeNode t in treeView1.Nodes) { t.Checked = true; t.BackColor = Color.LightGray; }

            treeView1.SelectedNode = null;
            treeView1.Refresh();
            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer3.Panel2, this.Name);
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")));
            System.Threading.Thread.Sleep(500);
            KillProcess taskkill = new KillProcess("qbp");
            StartTestRigol();

            // Cleared before each scan dialog, so a dialog that sets nothing yields null instead
            // of the previous board's number.
            FormStart.qrcode = null;
            FormQRCode qrcode = new FormQRCode("Načti základní DPS");
            qrcode.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // PadLeft only formats the protocol text. The stored serial stays as scanned: "1234"
            // is logged as "001234", and null is logged as "000000".
            TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");

            if (LCD_displej == true)
            {
                FormStart.qrcode = null;
                FormQRCode qrcodeled = new FormQRCode("Načti desku s displejem nebo ledkami.");
                qrcodeled.ShowDialog();
                DPSledserialnumber = FormStart.qrcode;
                TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena deska s displejem s číslem " + (DPSledserialnumber ?? "").PadLeft(6, '0') + "\r\n");

                // An empty, null or all-zero display-board serial jumps back without incrementing
                // testcounter, so this rescan can repeat without limit. String == handles null, so
                // the non-short-circuit | is harmless here.
                if (DPSledserialnumber == "" | DPSledserialnumber == null | DPSledserialnumber == "000000") { Writelog("Načtena deska: " + DPSledserialnumber); goto TestStart; }
            }
            FormStart.qrcode = null;
            FormQRCode qrcodeplc = new FormQRCode("Načti procesorovou DPS");
            qrcodeplc.ShowDialog();
            DPSplcserialnumber = FormStart.qrcode;

            TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena procesorová DPS s číslem " + (DPSplcserialnumber ?? "").PadLeft(6, '0') + "\r\n");

            // A bad main or processor serial retries with a count: testcounter goes 0→1→2→3 over
            // three retries, and the fourth bad scan closes the form.
            if (DPSplcserialnumber == "" | DPSplcserialnumber == null | DPSplcserialnumber == "000000" | DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
            { if (testcounter < 3) { testcounter++; goto TestStart; } else { Close(); return; } }

            // Test returns true only when the operator chooses to continue with another unit.
            if (Test() == true) { goto TestStart; }
        }

        /// <summary>
        /// Runs the steps of one unit and returns whether to test another. A duplicate serial jumps
        /// to FinishTest, which skips every step but still switches the supply off and asks the
        /// final question.
        /// </summary>
        private bool Test()
        {
            treeView1.SelectedNode = null;
            foreach (TreeNode t in treeView1.Nodes) { t.Checked = true; t.BackColor = Color.Transparent; }
            // Reset per unit. The string ShowError acts only while this is false, so only the
            // first error of a unit gets its dialog and protocol line.
            error = false;

            // An unsuitable board calls ShowError, which unchecks every node, so no step below
            // runs; the flow still reaches FinishTest.
            if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber)) { ShowError("DPS " + DPSmainserialnumber + " není vhodná pro tento výrobek!"); }
            if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber)) { ShowError("DPS " + DPSplcserialnumber + " není vhodná pro tento výrobek!"); }
            if (LCD_displej == true)
            {
                if (!Vhodnadeska(FormStart.moduleID, DPSledserialnumber)) { ShowError("DPS " + DPSledserialnumber + " není vhodná pro tento výrobek!"); }
                // With a display board, all three pairs of serials are compared; any match stops
                // the unit.
                if (DPSmainserialnumber == DPSplcserialnumber | DPSledserialnumber == DPSplcserialnumber | DPSledserialnumber == DPSmainserialnumber) { ShowError("Byly načteny stejné DPS !"); goto FinishTest; }
            }
            else { if (DPSmainserialnumber == DPSplcserialnumber) { ShowError("Byly načteny stejné DPS !"); goto FinishTest; } }
            // Modal prompt; the steps below start only after the operator confirms the wiring.
            DialogResult Port1 = MessageBox.Show("Připojte periferie, síť a zdroj Rigol DP832A na výstup 1!", "Připojte periferie, síť a napájení!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // Order matters. MinPowerTest switches output 1 on, and FindmoduleIP sets moduleip,
            // which the FTP steps after it need. A failing step's ShowError unchecks the remaining
            // nodes, so they are skipped.
            if (treeView1.Nodes[0].Checked ) { MinPowerTest(treeView1.Nodes[0]);}
            // DoEvents lets the tree colours and text boxes repaint between long blocking steps.
            if (treeView1.Nodes[1].Checked) { FindmoduleIP(treeView1.Nodes[1]); Application.DoEvents(); }
            if (treeView1.Nodes[2].Checked) { DeleteFiles(treeView1.Nodes[2]);  Application.DoEvents(); }
            if (treeView1.Nodes[3].Checked) { UploadTestFiles(treeView1.Nodes[3]);  Application.DoEvents(); }
            if (treeView1.Nodes[4].Checked) { WaitResetModule(treeView1.Nodes[4]);  Application.DoEvents(); }
            if (treeView1.Nodes[5].Checked) { TestBeeper(treeView1.Nodes[5]);  Application.DoEvents(); }
            // The communication test and the LED test share one node; the LED test runs whatever
            // the communication result, and the node colour it leaves depends on both.
            if (treeView1.Nodes[6].Checked) { testKomunikace(4,findsetting.FindValueOf("par_com4"),treeView1.Nodes[6]); TestLED(treeView1.Nodes[6]);  Application.DoEvents(); }
            if (treeView1.Nodes[7].Checked) { ManualSetRTC(treeView1.Nodes[7]);  Application.DoEvents(); }
            // FindmoduleMAC must come first because EvidenceMAC and the label printed in FinalTest
            // use macaddress.
            if (treeView1.Nodes[8].Checked) { FindmoduleMAC(); EvidenceMAC(); FinalTest(treeView1.Nodes[8]); }

            // Always reached, including after a duplicate scan, so the unit is left unpowered
            // before the operator decides what comes next.
            FinishTest:
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            System.Threading.Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            System.Threading.Thread.Sleep(100);

            if (error == true)
            {
                DialogResult dialogresult = MessageBox.Show("Špatné iPLC !!!\r\n Chcete pokračovat výrobou dalšího iPLC? ", "Výrobní test", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk);
                if (dialogresult == DialogResult.No) { Close(); }
                if (dialogresult == DialogResult.Yes) { return true; }
                if (dialogresult == DialogResult.Cancel) { return false; }
            }
            else
            {
                DialogResult dialogresult = MessageBox.Show("iPLC bylo otestováno!\r\n Chcete pokračovat výrobou dalšího iPLC? ", "Výrobní test", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk);
                if (dialogresult == DialogResult.No) { Close(); }
                if (dialogresult == DialogResult.Yes) { return true; }
                if (dialogresult == DialogResult.Cancel) { return false; }
            }
            
            // Reached after the operator chooses No, when the form has already been asked to
            // close.
            return false;
        }

        #endregion
        #region   Test subfunction

        /// <summary>
        /// Passes if the module answers a ping within the retry window. The first ping waits 1000
        /// ms; then up to 30 retries each wait up to 900 ms plus a 1 s sleep, roughly a minute at
        /// most. Success requires startcounter &lt; 30, so a reply that first arrives on the
        /// thirtieth retry still counts as a failure.
        /// </summary>
        private void WaitResetModule(TreeNode node)
        {
            string ipmod = findsetting.FindValueOf("iPLCIP");
            System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingReply pingreply = null;
            int startcounter = 0;
            pingreply = ping.Send(ipmod,1000);
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC wait for watch dog reset...\r\n");
            while (pingreply.Status != System.Net.NetworkInformation.IPStatus.Success & startcounter < 30) 
            { startcounter++; pingreply = ping.Send(ipmod, 900); System.Threading.Thread.Sleep(1000); }
            if (pingreply.Status==System.Net.NetworkInformation.IPStatus.Success & startcounter<30)
            {
                Writeprotocol("WATCHDOG", "Watchdog test ", "OK");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC watch dog reset :  OK \r\n");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writeprotocol("WATCHDOG", "Watchdog test ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC watch dog reset :  ERROR \r\n");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError();
            }
        }
        /// <summary>
        /// Runs the configured helper program in FormStart.SAVEDATA[3] and waits for it to exit,
        /// then takes the clipboard text as the module address. The helper is relied on to leave
        /// the address there; with no text on the clipboard, GetText gives an empty string, which
        /// fails the check.
        /// </summary>
        private void FindmoduleIP(TreeNode node)
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");
            string applicationname = findsetting.FindValueOf("FindBECKIP");
            string applicationarguments = "";
            Process proc = new Process();
            proc.StartInfo.FileName = applicationname;
            proc.StartInfo.Arguments = applicationarguments;
            proc.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            proc.EnableRaisingEvents = true;
            proc.Start();
            proc.WaitForExit();
            
            moduleip = Clipboard.GetText();
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC founded on : " + moduleip + "\r\n");
            // Contains is a substring test, not an address parse: any text holding the fixed
            // prefix passes, including a longer octet that starts with the same digits.
            if (!(moduleip.Contains("192.168.1"))) 
            {
                ShowError("Je nutné procesorou desku ručně přenastavit (nevhodná IP: " + moduleip + " ) \r\n Pomocí ChipTool nastavte DHCP.");
            }
            // The node turns green even when the address check failed; the failure shows only
            // through ShowError and the error flag.
            node.Checked = false;
            node.BackColor = Color.LightGreen;
        }
        
        /// <summary>
        /// Same helper-and-clipboard pattern as FindmoduleIP, with a different configured program.
        /// The MAC text is not validated here and is used as-is by EvidenceMAC and PrintInfoLabel.
        /// </summary>
        private void FindmoduleMAC()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");
            string applicationname = findsetting.FindValueOf("FindBECKMAC");
            string applicationarguments = "";
            Process proc = new Process();
            proc.StartInfo.FileName = applicationname;
            proc.StartInfo.Arguments = applicationarguments;
            proc.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            proc.EnableRaisingEvents = true;
            proc.Start();
            proc.WaitForExit();
            macaddress = Clipboard.GetText();
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC MAC address : " + macaddress + "\r\n");
        }

        /// <summary>
        /// Lists the module's files with the first credential pair. If that listing fails, it
        /// retries with the second pair, deletes with it when it succeeds, and in both cases
        /// power-cycles the module and runs FindmoduleIP again. Otherwise it deletes with the first
        /// pair. Any exception, such as iterating a still-null filelist, is swallowed.
        /// </summary>
        private void DeleteFiles(TreeNode node)
        {
            // FTPGetFileList clears error on success, so the incoming value is saved and ORed back
            // at the end.
            bool errorbefore = error;
            try
            {
                FTPGetFileList(filelist, "ftp", "ftp");
                if (error == true)
                {
                    FTPGetFileList(filelist, "FTP_USER", "FTP_PASSWORD");
                    if (error == true) { node.Checked = false; }
                    else
                    {
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        error = false;
                        foreach (string file in filelist)
                        { FTPDeleteFile(file, "FTP_USER", "FTP_PASSWORD"); }
                    }
                    RestartModule();
                    FindmoduleIP(treeView1.Nodes[1]);
                }
                else
                {                     
                    foreach (string file in filelist)
                    { FTPDeleteFile(file, "ftp", "ftp"); }
                        // A failed delete only unchecks this node; ShowError is not called, so the
                        // later steps still run and the error surfaces only in the final dialog.
                        if (error == true) { node.Checked = false; }
                        else
                        {
                            node.Checked = false;
                            node.BackColor = Color.LightGreen;
                            error = false;
                        }
                }
            }
            catch { }
            error = errorbefore | error;
        }

        /// <summary>
        /// Sets output 1 to 24 V with a 0.5 A limit, switches it on and waits 8 s, then queries the
        /// power. The output stays on for the steps that follow.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            //nastavení zdroje
            RIGOLDP832A.writeLine(":INST CH1");System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 0.5");System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 24");System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");System.Threading.Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH1,24V,0.5A,ON\r\n");
            System.Threading.Thread.Sleep(8000);
            
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");          
            
            try
            {
                // prevod hodnoty na double 
                minpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
                // kontrola hodnoty
                if (minpower >2 && minpower<4.1)
                {
                        Writeprotocol("POWER", "Power test: "+ minpower.ToString() + " (2.0W - 4.1W) ", "OK");
                        TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W \t\t|OK|\r\n");
                        node.BackColor = Color.LightGreen;
                    node.Checked = false;
                    
                }
                else 
                       {
                        Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (2.0W - 4.1W) ", "BAD");
                        TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W \t\t|BAD|\r\n");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError();
                    }
            }
            catch
            {
                // A failed read or parse logs minpower as it stood before, which is 0 for the
                // first unit or else the previous unit's reading. The node is not coloured, but
                // ShowError unchecks it along with all the others.
                Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (2.0W - 4.1W) ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W \t\t|BAD|\r\n");
                ShowError();
            }
        }

        /// <summary>
        /// Switches output 1 on again and waits 8 s, then runs testcom on the given PC port. Passes
        /// only when the returned code equals PLCport, so with PLCport 4 only the fourth pattern
        /// passes; codes 1 to 3 or 5 fail.
        /// </summary>
        private bool testKomunikace(int PLCport, string PCcom, TreeNode node)
        {
            RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n");
            System.Threading.Thread.Sleep(8000);
            com1 = 0;
            com1 = testcom(PLCport, PCcom);
            string zprávakom = "Chyba komunikace:\r\n\n";
            switch (com1)
            {
                case 0:
                    zprávakom += "COM - netestován\r\n";
                    break;
                case 1:
                    zprávakom += "COM - OK\r\n";
                    break;
                case 2:
                    zprávakom += "kabel COM je špatně zapojen\r\n";
                    break;
                case 3:
                    zprávakom += "kabel COM je špatně zapojen\r\n";
                    break;
                case 4:
                    zprávakom += "kabel COM je špatně zapojen\r\n";
                    break;
                case 5:
                    zprávakom += "COM - nemá připojen kabel označený názvem COM nebo NEKOMUNIKUJE\r\n";
                    break;
            }
            zprávakom += " Otestovat Znovu ? ";
            if (com1 == PLCport)
            {
                Writeprotocol("COM", PLCport.ToString() + " communication test ", "OK"); 
                TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " OK\r\n");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("COM", PLCport.ToString() + " communication test ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " ERROR\r\n");                
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
                return false;
            }
           
        }
        /// <summary>
        /// Opens the port at 9600 8N1, discards bytes already buffered, then reads byte by byte,
        /// appending each as two hex digits. It stops once one of four fixed patterns is present
        /// and at least 16 hex digits (8 bytes) have been read. It then writes the fixed reply
        /// belonging to that pattern and returns 1 to 4, or 5 if opening fails or no byte arrives
        /// within 12 s.
        /// </summary>
        private int testcom(int port, string com)
        {
            int check_rtc;
            int b;
            string data_cis;

            SerialPort pcomProhl = new SerialPort();

            if (!pcomProhl.IsOpen)
            {
                try
                {
                    pcomProhl.PortName = com;
                    pcomProhl.BaudRate = 9600;
                    pcomProhl.DataBits = 8;
                    pcomProhl.Parity = Parity.None;
                    pcomProhl.StopBits = StopBits.One;
                    pcomProhl.WriteBufferSize = 30000;
                    pcomProhl.Close();
                    // Any exception while configuring or opening the port returns 5 before
                    // anything is read.
                    pcomProhl.Open();
                    pcomProhl.ReadTimeout = 12000;
                }
                catch { return 5; }
            }
            else
            {
                pcomProhl.Close();
                pcomProhl.Open();
            }
            string timeraddr = pcomProhl.ReadExisting();
            check_rtc = 5;
            string data1ram = "";
            do
            {
                // A read timeout breaks the loop with 5. The checks below still run, so a pattern
                // already received, even with fewer than 8 bytes, overrides the 5.
                try { b = pcomProhl.ReadByte(); data_cis = String.Format("{0:X2}", b); data1ram += data_cis; }
                catch { check_rtc = 5; break; };
            }
            while ((data1ram.IndexOf("0103000A", 0) <= -1 | data1ram.Length < 16) & (data1ram.IndexOf("0103000B", 0) <= -1 | data1ram.Length < 16) & (data1ram.IndexOf("0103000C", 0) <= -1 | data1ram.Length < 16) & (data1ram.IndexOf("0103000D", 0) <= -1 | data1ram.Length < 16));

            // The checks are independent ifs; if several patterns are present, each matching reply
            // is written and the highest code wins.
            if (data1ram.IndexOf("0103000A", 0) > -1)
            {
                byte[] prikaz = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                pcomProhl.Write(prikaz, 0, prikaz.Length);
                check_rtc = 1;
            }
            if (data1ram.IndexOf("0103000B", 0) > -1)
            {
                byte[] prikaz = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                pcomProhl.Write(prikaz, 0, prikaz.Length);
                check_rtc = 2;
            }
            if (data1ram.IndexOf("0103000C", 0) > -1)
            {
                byte[] prikaz = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                pcomProhl.Write(prikaz, 0, prikaz.Length);
                check_rtc = 3;
            }
            if (data1ram.IndexOf("0103000D", 0) > -1)
            {
                byte[] prikaz = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 };
                pcomProhl.Write(prikaz, 0, prikaz.Length);
                check_rtc = 4;
            }
            pcomProhl.Close();
            return check_rtc;
        }

        /// <summary>
        /// Unconditional version: unchecks every node so the remaining steps in Test are skipped,
        /// and sets error. It shows no dialog and writes no protocol line.
        /// </summary>
        private void ShowError()
        {
            foreach (TreeNode t in treeView1.Nodes) { t.Checked = false; }
            error = true;
        }

        #endregion
        #region TestFunkci

        /// <summary>
        /// Power-cycles the module: output off, 5 s, output on, 8 s. That blocks the UI thread for
        /// about 13 s per call.
        /// </summary>
        private void RestartModule()
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF\r\n");
            System.Threading.Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            System.Threading.Thread.Sleep(5000);

            RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n");
            System.Threading.Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON\r\n");
            System.Threading.Thread.Sleep(8000);
        }
            
        /// <summary>
        /// Operator check; any answer other than Yes fails the step.
        /// </summary>
        private void TestBeeper(TreeNode node)
        {
            string message = "Byl slyšet pípák?";
            string caption = "Test Beeper";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon icons = MessageBoxIcon.Asterisk;
            DialogResult result = MessageBox.Show(message, caption, buttons, icons);

            if (result == DialogResult.Yes)
            {
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                Writeprotocol("BEEPER", "Beeper test ", "OK");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  OK \r\n");
            }
            else
            {
                Writeprotocol("BEEPER", "Beeper test ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  ERROR \r\n");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();                
            }
        }
        
        /// <summary>
        /// Two operator checks around a power cycle. The first confirms the clock was set with the
        /// module's buttons, and the second, after the restart, confirms it kept the time. Both
        /// answers write protocol lines, but the node colour reflects only the second: No then Yes
        /// ends green, while error stays set and the nodes stay unchecked.
        /// </summary>
        private void ManualSetRTC(TreeNode node)
        {
            string message = "Nastavte pomocí tlačítek datum a čas.";
            string caption = "Výrobní test";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon icons = MessageBoxIcon.Asterisk;
            DialogResult result = MessageBox.Show(message, caption, buttons, icons);

            if (result == DialogResult.No)
            {
                node.BackColor = Color.Red;
                node.Checked = false;
                TbLog.AppendText(DateTime.Now.ToString() + ":SET iPLC RTC :  ERROR \r\n");
                Writeprotocol("RTC", "SET RTC test", "BAD");
                ShowError();
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ":SET iPLC RTC :  OK \r\n");
                Writeprotocol("RTC", "SET RTC test", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            // The restart runs even when the first answer was No.
            RestartModule();
            message = "Zkontrolujte nastavení data a času.\r\n Je datum a čas v pořádku?";
            caption = "Kontrola";
            buttons = MessageBoxButtons.YesNo;
            icons = MessageBoxIcon.Asterisk;
            result = MessageBox.Show(message, caption, buttons, icons);

            if (result == DialogResult.No)
            {
                node.BackColor = Color.Red;
                node.Checked = false;
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC RTC :  ERROR \r\n");
                Writeprotocol("RTC", "RTC test", "BAD");
                ShowError();
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC RTC :  OK \r\n");
                Writeprotocol("RTC", "RTC test", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
        }

        /// <summary>
        /// Opens the configured COM port and attaches testkontrola4, so every burst of incoming
        /// data gets the fourth reply while the operator watches the LEDs. The port is closed after
        /// the answer. A Yes leaves the colour from testKomunikace unchanged.
        /// </summary>
        private void TestLED(TreeNode node)
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC LED Test ...\r\n");
            SerialPort comPrihl9 = new SerialPort();
            
            if (!comPrihl9.IsOpen)
            {
                comPrihl9.PortName = findsetting.FindValueOf("par_com4");
                comPrihl9.BaudRate = 9600;
                comPrihl9.DataBits = 8;
                comPrihl9.Parity = Parity.None;
                comPrihl9.StopBits = StopBits.One;
                comPrihl9.WriteBufferSize = 30000;
                comPrihl9.Close();
                comPrihl9.Open();
                comPrihl9.DiscardOutBuffer();
                comPrihl9.DiscardInBuffer();

                comPrihl9.ReadTimeout = 50;
            }
            else
            {
                comPrihl9.Close();
                comPrihl9.Open();
            }
            comPrihl9.DataReceived += testkontrola4;
            string message = "Blikají všechny 3 komunikační diody?";
            string caption = "Test LED";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon icons = MessageBoxIcon.Asterisk;
            DialogResult result = MessageBox.Show(message, caption, buttons, icons);

            if (result == DialogResult.Yes)
            {
                node.Checked = false;
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  OK \r\n");
                Writeprotocol("COM LED", "Comm LED test", "OK");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  ERROR \r\n");
                Writeprotocol("COM LED", "Comm LED test", "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
            }

            comPrihl9.Close();
        }

        /// <summary>
        /// Runs on a serial-port event thread, so it touches only the port, never the form's
        /// controls. It waits 40 ms so bytes arriving meanwhile are discarded too, then writes its
        /// fixed reply. The four handlers differ only in their reply bytes, which match the replies
        /// testcom writes for codes 1 to 4. Exceptions are swallowed.
        /// </summary>
        private void testkontrola1(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serPrihl9 = (SerialPort)sender;
                System.Threading.Thread.Sleep(40);
                serPrihl9.ReadExisting();
                byte[] prikaz = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                serPrihl9.Write(prikaz, 0, prikaz.Length);
            }
            catch { }
        }

        private void testkontrola2(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serPrihl9 = (SerialPort)sender;
                System.Threading.Thread.Sleep(40);
                serPrihl9.ReadExisting();
                byte[] prikaz = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                serPrihl9.Write(prikaz, 0, prikaz.Length);
            }
            catch { }
        }

        private void testkontrola3(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serPrihl9 = (SerialPort)sender;
                System.Threading.Thread.Sleep(40);
                serPrihl9.ReadExisting();
                byte[] prikaz = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                serPrihl9.Write(prikaz, 0, prikaz.Length);
            }
            catch { }
        }

        private void testkontrola4(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serPrihl9 = (SerialPort)sender;
                System.Threading.Thread.Sleep(40);
                serPrihl9.ReadExisting();
                byte[] prikaz = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 };
                serPrihl9.Write(prikaz, 0, prikaz.Length);
            }
            catch { }
        }

        /// <summary>
        /// Uploads the protocol and log text for every scanned board with the current error flag
        /// before the final upload and the display check, so the lines those write are not in the
        /// uploaded texts. It then switches to the configured module address, uploads the final
        /// files and power-cycles the module, and asks the operator to confirm the display text.
        /// </summary>
        private void FinalTest(TreeNode node)
        {
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtocol.Text,error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text,error);
            SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtocol.Text,error);
            SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text,error);
            if (LCD_displej == true)
            { 
                SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "protocol", TbProtocol.Text,error);
                SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "log", TbLog.Text,error);
            }
            moduleip = findsetting.FindValueOf("iPLCIP");
            UploadFinalFiles(treeView1.Nodes[8]);// upload finálních souborů

            string message2 = "Zkontrolujte na displeji: MENU DEFINITION MISSING";
            string caption2 = "Final test";
            MessageBoxButtons buttons2 = MessageBoxButtons.YesNo;
            MessageBoxIcon icons2 = MessageBoxIcon.Information;
            DialogResult result2 = MessageBox.Show(message2, caption2, buttons2, icons2);
            if (result2 == DialogResult.Yes)
            {
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                Writeprotocol("FINAL SET", "Final test ", "OK");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  OK \r\n");
                
            }
            else
            {
                Writeprotocol("FINAL SET", "Final test ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  ERROR \r\n");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
            }

            //tisk štítků
            if (FormStart.printOKlabel == true)
            {
                DialogResult dialogresult = MessageBox.Show("Chcete vytisknout označovací štítek?", "Označovací štítek", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                if (dialogresult == DialogResult.Yes) { PrintInfoLabel(); }
                else { FormStart.printOKlabel = false; }
            }
        }

        #endregion        
        #region Get Data From Server

        /// <summary>
        /// Returns true if the board's serial matches a component allowed for the product. Each
        /// reply is split into lines and its first line is blanked. A match is when field 0 of any
        /// component line equals field 1 of the board reply's second line, e.g. component "X12;..."
        /// against board line "a;X12;...". Short replies or missing fields throw, which returns
        /// false and is reported as an unsuitable board.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku, string DPSserial)
        {
            // načtení informací o výrobku ze serveru
            try
            {
                string[] vhodnekomponenty = SERVER.SEND(@"sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                vhodnekomponenty[0] = "";

                string[] vhodneverze = SERVER.SEND(@"sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                vhodneverze[0] = "";

                string[] infoodpovedi = SERVER.SEND(@"galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSserial, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                infoodpovedi[0] = "";

                foreach (string data in vhodnekomponenty)
                {
                    if (data != "")
                    {
                        if (data.Split(';')[0] == infoodpovedi[1].Split(';')[1]) { return true; }
                    }

                }
                foreach (string data in vhodnekomponenty)
                {
                    if (data != "")
                    {
                        // Runs only when no component matched. It shows the required board for
                        // each component whose field 1 equals field 6 of the second firmware line.
                        if (data.Split(';')[1] == vhodneverze[1].Split(';')[6]) { MessageBox.Show("Musí být použita deska: " + vhodneverze[1].Split(';')[6]); }
                    }
                }
                return false;

            }
            catch
            {
                return false;
            }
        }
        #endregion
        
        #region file Transfers

        /// <summary>
        /// Clears error first, so after the call error reflects only this file; callers have to
        /// accumulate across files. It copies the file in 2048-byte chunks to A:/ with the file's
        /// own name. Any exception logs the file and sets error.
        /// </summary>
        private void FTPUploadfile(string filetoupload, string user, string password)
        {            
            error = false;
            try
            {
                FileInfo fileInf = new FileInfo(filetoupload);
                FtpWebRequest reqFTP;
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + moduleip + "/A:/" + fileInf.Name));
                reqFTP.Credentials = new NetworkCredential(user,password);
                reqFTP.KeepAlive = false;
                reqFTP.Timeout = 5000;
                reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
                reqFTP.UseBinary = true;
                reqFTP.ContentLength = fileInf.Length;
                int buffLength = 2048;
                byte[] buff = new byte[buffLength];
                int contentLen;
                System.Threading.Thread.Sleep(200);
                FileStream fs = fileInf.OpenRead();
                System.Threading.Thread.Sleep(200);
                Stream strm = reqFTP.GetRequestStream();
                contentLen = fs.Read(buff, 0, buffLength);
                while (contentLen != 0)
                {
                    strm.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }
                strm.Close();
                fs.Close();
                TbLog.AppendText(DateTime.Now.ToString() + " Uploading file OK : " + filetoupload.ToString() + "\r\n");
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " Uploading file ERROR : " + filetoupload.ToString() + "\r\n");
                error = true;
            }
        }

        /// <summary>
        /// Lists A: in passive mode with a 1 s timeout and splits the reply on CRLF, dropping empty
        /// entries. The result goes to the filelist field and is logged line by line. Success
        /// clears error and failure sets it; on failure filelist is left unchanged.
        /// </summary>
        private void FTPGetFileList(string[] FTPFileList, string user, string password)
        {
            FtpWebRequest reqFTP;
            try
            {
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + moduleip + "//A:"));
            reqFTP.Credentials = new NetworkCredential(user,password);
            reqFTP.Timeout = 1000;
            reqFTP.KeepAlive = true;
            reqFTP.Method = WebRequestMethods.Ftp.ListDirectory;
            reqFTP.UseBinary = true;
            reqFTP.UsePassive = true;
            using (FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream))
                        {
                            filelist = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string file in filelist) { TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : " + file + "\r\n"); }
                        }
                    }
                }
            
            error = false;
            }
            catch { TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : READING ERROR \r\n");error = true; }
            reqFTP = null;
        }
        /// <summary>
        /// The name is appended right after "//A:" with no separator, so names are used exactly as
        /// the listing returned them. A failure sets error; success never clears it.
        /// </summary>
        private void FTPDeleteFile(string filename, string user, string password)
        {
            try
            {
                FtpWebRequest reqFTP;
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + moduleip + "//A:" + filename));
                reqFTP.Credentials = new NetworkCredential(user, password);
                reqFTP.Method = WebRequestMethods.Ftp.DeleteFile;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                response.Close();
                reqFTP = null;
                TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + "|OK|\r\n");
            }
            catch { TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + "|ERROR|\r\n"); error = true; }
        }

        /// <summary>
        /// Uploads every file in the fixed test folder with the first credential pair. Each upload
        /// resets error, so chybauploadu keeps the OR: if file a fails and file b succeeds, error
        /// ends false but chybauploadu stays true, and the step is marked BAD.
        /// </summary>
        private void UploadTestFiles(TreeNode node)
        {
            string uploadfolder = "L:\\WORK-Elektro\\GALSAVEL\\programovani\\iPLC\\power_beck\\miniPLC";
            bool errorbefore = error;
            string[] files = Directory.GetFiles(uploadfolder);
            bool chybauploadu = false;
            foreach (string file in files) { FTPUploadfile(file, "ftp", "ftp"); chybauploadu = chybauploadu || error; }
            // With an empty folder no upload runs, so error keeps its incoming value, and a
            // failure carried over from DeleteFiles marks this step BAD.
            error = error || chybauploadu;
            if (error == false)
            {
                Writeprotocol("FILES", "Upload test files from " + uploadfolder, "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("FILES", "Upload test files " + uploadfolder, "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
            }
            error = errorbefore | error;
        }

        /// <summary>
        /// Lists and deletes the module's files with the second credential pair, then uploads every
        /// file in the fixed final folder and power-cycles the module. chybauploadu starts from
        /// error after the deletes, so a failed listing or delete also makes the FILES line BAD.
        /// This method colours no node and does not call ShowError.
        /// </summary>
        private void UploadFinalFiles(TreeNode node)
        {
            string uploadfolder = "L:\\WORK-Elektro\\GALSAVEL\\programovani\\iPLC\\power_beck\\_clean_project_mini_PLC";
            bool errorbefore = error;
            FTPGetFileList(filelist, "FTP_USER", "FTP_PASSWORD");
            foreach (string file in filelist) { FTPDeleteFile(file, "FTP_USER", "FTP_PASSWORD"); }
            string[] files = Directory.GetFiles(uploadfolder);
            bool chybauploadu = error;
            foreach (string file in files) { FTPUploadfile(file, "FTP_USER", "FTP_PASSWORD"); chybauploadu = chybauploadu || error; }
            error = errorbefore | error | chybauploadu;
            Writeprotocol("FILES", "Upload final files from " + uploadfolder, chybauploadu ? "BAD" : "OK");

            RestartModule();
        }
        #endregion    

        #region button functions

        /// <summary>
        /// The whole session, with all of its modal dialogs, runs inside the Load handler and
        /// returns only when Start ends.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        private void FormUI010_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }



        /// <summary>
        /// Opens the clicked picture's file with the shell's default program; senders that are not
        /// PictureBox are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox picBox = sender as PictureBox;
            if (picBox != null)
            {
                Process.Start(picBox.ImageLocation);
            }
        }

        

        #endregion
        #region Protiklady
        /// <summary>
        /// Called on every pass of Start, so each unit's log and protocol start empty, apart from
        /// the header and tester name.
        /// </summary>
        private void createprotokol()
        {
            TbLog.Clear();
            TbLog.Refresh();
            TbProtocol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
            TbProtocol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");
        }
        /// <summary>
        /// DoEvents and Refresh make the line appear at once even while the UI thread is busy with
        /// blocking steps.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters, so the |status| column lines up in the
        /// fixed-width protocol box. "BEEPER: Beeper test " is 20 characters and gets 50 spaces;
        /// text of 70 or more gets none.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string helpmsg = fce + ": " + message;
            int numberspace = 70 - helpmsg.Length;
            string spaces = helpmsg;
            for (int i = 0; i < numberspace; i++) { spaces += " "; }
            TbProtocol.AppendText(DateTime.Now.ToString() + " " + spaces + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Connects on port 5555, queries the identity and checks the reply for the expected
        /// instrument string. On a match it selects CH1 at 24 V with a 1 A limit but does not
        /// switch the output on. On a mismatch it logs and shows a message, and the session carries
        /// on.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");
                RIGOLDP832A.writeLine(":INST CH1");System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");System.Threading.Thread.Sleep(100);
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");MessageBox.Show("Power source RigolDP832 not connected!\r\n"); }
        }

        /// <summary>
        /// Acts only for the first error of a unit; while error is already true, the message is
        /// dropped entirely. The dialog lets the operator print an error label, read back from
        /// FormStart.returnvalue. The message is then added to the protocol, every node is
        /// unchecked and error is set.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                FormWhatDoNext fwdn = new FormWhatDoNext(chyba  + "\r\nChcete vytisknout označovací štítek?\r\n",
                    "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                fwdn.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // The label takes characters 0–59 and 60–129 of the padded text. A
                        // 20-character message gives a first line padded with spaces and an
                        // all-space second line, while a longer one is cut at 130 on the label but
                        // kept whole in the protocol.
                        chyba = chyba.PadRight(130, ' ');
                        string Header = "ERROR: ";
                        string xtext1 = chyba.Substring(0, 60);
                        string xtext2 = chyba.Substring(60, 70);
                        string xopsign = FormStart.uzivatelJmeno;
                        string xopdatetime = System.DateTime.Now.ToString();
                        string xmidamsn = DPSmainserialnumber;
                        string xpcbsn = DPSmainserialnumber;
                        string xrohsnorohs = "ERROR";
                        string xsasnopb = "1";
                        string xPrinter = FormStart.printerNAME;

                        PrintLabelviamng PrintLabel = new PrintLabelviamng();
                        PrintLabel.Print(Header, xtext1, xtext2, xopsign, xopdatetime, xmidamsn, xpcbsn, xrohsnorohs, xsasnopb, xPrinter);
                        break;
                    case 3: break;
                }
                TbProtocol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode t in treeView1.Nodes) { t.Checked = false; }
                error = true;
            }
        }

        /// <summary>
        /// Clears the MAC records for both board serials, then pairs macaddress with the processor
        /// board. Success requires "OK" in the first reply line; anything else fails the unit
        /// through ShowError.
        /// </summary>
        private void EvidenceMAC()
        {
            datafromserver = SERVER.SEND(@"galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u MainDPS " + DPSmainserialnumber);
            datafromserver = SERVER.SEND(@"galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u PLCDPS " + DPSplcserialnumber);
            datafromserver = SERVER.SEND(@"galsavel_vyroba/dps_info.php?type=naparovat_dps_mac&vyrobni_cislo_dps=" + DPSplcserialnumber + "&mac_adresa=" + macaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver[0].Contains("OK") & datafromserver[0] != null)
            {
                Writelog("Přiřazení MAC proběhlo. MAC:" + macaddress);
                Writeprotocol("MAC", macaddress, "OK");
            }
            else
            {
                Writelog("Přiřazení MAC se nezdařilo. MAC:" + macaddress);
                Writeprotocol("MAC", macaddress, "ERROR");
                ShowError("Přiřazení MAC se nezdařilo. MAC:" + macaddress);
            }
        }
        private void PrintInfoLabel()
        {
            string Header = "PN:" + FormStart.moduleID;
            string xtext1 = "Otestováno";
            string xtext2 = "MainDPS:" + DPSmainserialnumber + " + PlcDPS:" + DPSplcserialnumber;
            string xopsign = FormStart.uzivatelJmeno;
            string xopdatetime = System.DateTime.Now.ToString();
            // Prints only the last six characters of the MAC in this field: "ABCDEF123456" gives
            // "123456". A shorter value is printed whole.
            string xmidamsn = macaddress.Length >= 6 ? macaddress.Substring(macaddress.Length - 6, 6) : macaddress; // zde tisknu MAC
            string xpcbsn = "MAC " + macaddress; // zde tisknu MAC
            string xrohsnorohs = "TESTED";
            string xsasnopb = "1"; 
            string xPrinter = FormStart.printerNAME;

            PrintLabelviamng PrintLabel = new PrintLabelviamng();
            PrintLabel.Print(Header, xtext1, xtext2, xopsign, xopdatetime, xmidamsn, xpcbsn, xrohsnorohs, xsasnopb, xPrinter);
        }
        #endregion

        #region nastavovani
        /// <summary>
        /// Reads product parameter 29 from the server. The display board is assumed unless the
        /// first reply line contains "bez displeje", so an empty reply also sets LCD_displej to
        /// true.
        /// </summary>
        private void FindPeriferie(string idvyrobku)
        {
            datafromserver = SERVER.SEND(@"skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=29", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            Writelog("LCD - parametr 29: " + datafromserver[0]);
             if (datafromserver[0].IndexOf("bez displeje") < 0)
             {
                LCD_displej = true;
            }
             else { LCD_displej = false; }
        }
        #endregion

    }

}
