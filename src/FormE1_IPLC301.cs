/*
 * Runs an interactive production test of one controller unit after another. It reads board serial
 * numbers from QR dialogs and checks them against server data. It then drives a SCPI bench supply,
 * FTP, ping, serial ports and operator yes/no dialogs through the steps listed in treeView1.
 * Everything runs inside the Load handler on the UI thread, with Application.DoEvents letting the
 * window repaint between steps. The steps share the error flag and the tree nodes' Checked state.
 * Any failure unchecks every node, so later steps are skipped. Results go to TbLog, the padded
 * TbProtocol report, the server and optional printed labels.
 */
using Modbus_Poll_CS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using scpioverlan;

namespace AutoTester3
{
    public class FormE1_IPLC301 : Form
    {
        /// <summary>
        /// Settings lookup by key; every IP, port, COM name and tool path used below comes through
        /// FindValueOf.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Sends relative server paths with query strings and returns the response text, which
        /// callers split into lines.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// SCPI connection to the bench supply whose channel 1 powers the unit under test;
        /// MinPowerTest, testKomunikace, RestartModule and Test switch its output.
        /// </summary>
        private LANSCPI RIGOLDP832A = new LANSCPI();
        /// <summary>
        /// Only closed when the form closes.
        /// </summary>
        private modbus MODBUS = new modbus();
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Filled by FTPGetFileList with the unit's directory listing and consumed by the delete
        /// loops that follow each listing.
        /// </summary>
        private string[] filelist = null;
        /// <summary>
        /// Host part of every FTP URI. FindmoduleIP sets it from the discovery tool, and FinalTest
        /// replaces it with the configured address before the final upload.
        /// </summary>
        private string moduleip = "";
        /// <summary>
        /// Filled by FindmoduleMAC from the clipboard, then used by EvidenceMAC and PrintInfoLabel.
        /// </summary>
        private string macaddress = "";
        private double minpower = 0.0;
        /// <summary>
        /// Serial port reused by testcom, which closes and reconfigures it on every call.
        /// </summary>
        private SerialPort test = new SerialPort();
        /// <summary>
        /// Result code of the last testcom call: 1 to 4 for the marker that was answered, 5 for a
        /// read failure or timeout.
        /// </summary>
        private int com1 = 0;
        /// <summary>
        /// Shared failure flag. Both ShowError overloads set it, and the FTP helpers reset it per
        /// call. Steps that call those helpers save the previous value and OR it back, so one
        /// failure stays recorded for the rest of the unit.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Raw scanned codes, stored without the zero padding shown in the protocol; they key the
        /// suitability checks, server uploads and labels.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSplcserialnumber;
        private string DPSledserialnumber;
        /// <summary>
        /// True unless the product parameter read in FindPeriferie says otherwise; it adds a third
        /// board scan, check and server upload.
        /// </summary>
        private bool LCD_displej = false;
        /// <summary>
        /// Last server reply split into lines; EvidenceMAC and FindPeriferie read only element 0.
        /// </summary>
        private string[] datafromserver;
        private IContainer components = (IContainer)null;
        private TextBox TbLog;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private TextBox TbProtocol;
        private SplitContainer splitContainer3;
        private TreeView treeView1;
        private PictureBox pictureBox1;
        /// <summary>
        /// Builds the controls; the whole test session starts later, from the Load event.
        /// </summary>
        public FormE1_IPLC301()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Session loop, one pass per unit: it resets the UI, connects the supply, scans the board
        /// codes and runs Test. Test returning true starts the next unit, and false ends the loop.
        /// </summary>
        private void Start()
        {
            // Set once per session; FinalTest clears it when the operator declines a label, which
            // suppresses the label question for all later units.
            FormStart.printOKlabel = true;
            // Counts passes with an invalid main or processor code; after three retries the fourth
            // failure closes the form.
            int num = 0;
            while (true)
            {
                this.FindPeriferie(FormStart.moduleID);
                this.createprotokol();
                // Marks every step as pending (checked, grey) before the next unit's scans.
                foreach (TreeNode treeNode in this.treeView1.Nodes)
                {
                    treeNode.Checked = true;
                    treeNode.BackColor = Color.LightGray;
                }
                this.treeView1.SelectedNode = (TreeNode)null;
                this.treeView1.Refresh();
                this.Text = FormStart.moduleNAME;
                // Loads the picture named "automat" into the right-hand panel for the operator.
                this.findpic.FIND("automat", this.splitContainer3.Panel2, this.Name);
                this.RIGOLDP832A.Connect(this.findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(this.findsetting.FindValueOf("RigolDP832APort")));
                Thread.Sleep(500);
                // Ends any running process with the given name before the supply is set up.
                new KillProcess("qbp");
                this.StartTestRigol();
                // Cleared before each scan dialog so that a dialog closed without a scan leaves
                // null rather than the previous board's code.
                FormStart.qrcode = (string)null;
                new FormQRCode("Načti základní DPS").ShowDialog();
                this.DPSmainserialnumber = FormStart.qrcode;
                // Zero padding applies only to the protocol text; for example a scan of "42" is
                // shown as 000042 but stored as "42".
                this.TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (this.DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");
                FormStart.qrcode = (string)null;
                new FormQRCode("Načti procesorovou DPS").ShowDialog();
                this.DPSplcserialnumber = FormStart.qrcode;
                this.TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena procesorová DPS s číslem " + (this.DPSplcserialnumber ?? "").PadLeft(6, '0') + "\r\n");
                // The third scan is asked only for variants with a display board.
                if (this.LCD_displej)
                {
                    FormStart.qrcode = (string)null;
                    new FormQRCode("Načti desku s displejem nebo ledkami.").ShowDialog();
                    this.DPSledserialnumber = FormStart.qrcode;
                    this.TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena deska s displejem s číslem " + (this.DPSledserialnumber ?? "").PadLeft(6, '0') + "\r\n");
                    // An empty, null or all-zero display-board code restarts the pass without
                    // incrementing num.
                    if (this.DPSledserialnumber == "" || this.DPSledserialnumber == null || this.DPSledserialnumber == "000000")
                    {
                        this.Writelog("Načtena deska: " + this.DPSledserialnumber);
                        continue;
                    }
                }
                // All four conditions must hold: neither the main nor the processor code may be
                // empty, null or "000000".
                if (!(this.DPSplcserialnumber == "" || this.DPSplcserialnumber == null || (this.DPSplcserialnumber == "000000" || this.DPSmainserialnumber == "") || (this.DPSmainserialnumber == null || this.DPSmainserialnumber == "000000")))
                {
                    // Yes in Test's final dialog returns true and loops to the next unit; Cancel,
                    // or No after Close, breaks out.
                    if (this.Test())
                        continue;
                    break;
                }
                else if (num < 3)
                {
                    ++num;
                    continue;
                }
                this.Close();
                break;
            }
        }
        /// <summary>
        /// Runs the steps for one unit in fixed tree order and reports whether the operator wants
        /// to test another. Each step runs only while its node is still checked. Because every
        /// failure path calls ShowError, the first failure skips all remaining steps, though the
        /// supply is still switched off.
        /// </summary>
        private bool Test()
        {
            // Clears the grey pending colour from Start; steps then colour their node green or
            // red.
            this.treeView1.SelectedNode = (TreeNode)null;
            foreach (TreeNode treeNode in this.treeView1.Nodes)
            {
                treeNode.Checked = true;
                treeNode.BackColor = Color.Transparent;
            }
            // Cleared here so the first failure of this unit gets ShowError(string)'s dialog,
            // which appears only while error is false.
            this.error = false;
            // Each scanned board must belong to the product; failures are recorded but the check
            // continues, so a second unsuitable board adds no second dialog.
            if (!this.Vhodnadeska(FormStart.moduleID, this.DPSmainserialnumber))
                this.ShowError("DPS " + this.DPSmainserialnumber + " není vhodná pro tento výrobek!");
            if (!this.Vhodnadeska(FormStart.moduleID, this.DPSplcserialnumber))
                this.ShowError("DPS " + this.DPSplcserialnumber + " není vhodná pro tento výrobek!");
            bool sameBoards;
            if (this.LCD_displej)
            {
                if (!this.Vhodnadeska(FormStart.moduleID, this.DPSledserialnumber))
                    this.ShowError("DPS " + this.DPSledserialnumber + " není vhodná pro tento výrobek!");
                // For three boards any equal pair counts as a duplicate; for example main 100,
                // processor 200 and display 100 is rejected.
                sameBoards = this.DPSmainserialnumber == this.DPSplcserialnumber | this.DPSledserialnumber == this.DPSplcserialnumber | this.DPSledserialnumber == this.DPSmainserialnumber;
            }
            else
                sameBoards = this.DPSmainserialnumber == this.DPSplcserialnumber;
            // Duplicate codes skip every step, including the power-up.
            if (sameBoards)
            {
                this.ShowError("Byly načteny stejné DPS !");
            }
            else
            {
                string text = "Připojte periferie, síť a zdroj Rigol DP832A na výstup 1!";
                string caption = "Připojte periferie, síť a napájení!";
                // Waits for the operator to confirm wiring and power before the supply is switched
                // on in MinPowerTest.
                MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Node indexes follow the order in InitializeComponent: power, find, delete,
                // upload test, watchdog, beeper, communication, RTC, final. Reordering nodes there
                // changes which step runs here.
                if (this.treeView1.Nodes[0].Checked)
                    this.MinPowerTest(this.treeView1.Nodes[0]);
                if (this.treeView1.Nodes[1].Checked)
                {
                    // Sets moduleip; every FTP step below depends on it.
                    this.FindmoduleIP(this.treeView1.Nodes[1]);
                    // Lets the tree colours and log repaint, since this runs on the UI thread.
                    Application.DoEvents();
                }
                if (this.treeView1.Nodes[2].Checked)
                {
                    // May power-cycle the unit and run discovery again when the first login is
                    // refused.
                    this.DeleteFiles(this.treeView1.Nodes[2]);
                    Application.DoEvents();
                }
                if (this.treeView1.Nodes[3].Checked)
                {
                    this.UploadTestFiles(this.treeView1.Nodes[3]);
                    Application.DoEvents();
                }
                if (this.treeView1.Nodes[4].Checked)
                {
                    // Waits for the unit to answer ping again after the test files were uploaded.
                    this.WaitResetModule(this.treeView1.Nodes[4]);
                    Application.DoEvents();
                }
                if (this.treeView1.Nodes[5].Checked)
                {
                    this.TestBeeper(this.treeView1.Nodes[5]);
                    Application.DoEvents();
                }
                // Checks the four serial lines in order; TestLED then runs as part of the same
                // node.
                if (this.treeView1.Nodes[6].Checked)
                {
                    this.testKomunikace(1, this.findsetting.FindValueOf("par_com1"), this.treeView1.Nodes[6]);
                    this.testKomunikace(2, this.findsetting.FindValueOf("par_com2"), this.treeView1.Nodes[6]);
                    this.testKomunikace(3, this.findsetting.FindValueOf("par_com3"), this.treeView1.Nodes[6]);
                    this.testKomunikace(4, this.findsetting.FindValueOf("par_com4"), this.treeView1.Nodes[6]);
                    this.TestLED(this.treeView1.Nodes[6]);
                    Application.DoEvents();
                }
                if (this.treeView1.Nodes[7].Checked)
                {
                    this.ManualSetRTC(this.treeView1.Nodes[7]);
                    Application.DoEvents();
                }
                if (this.treeView1.Nodes[8].Checked)
                {
                    // MAC discovery and server pairing happen just before FinalTest, whose server
                    // upload includes their protocol lines.
                    this.FindmoduleMAC();
                    this.EvidenceMAC();
                    this.FinalTest(this.treeView1.Nodes[8]);
                }
            }
            // Runs on every path, success, failure or duplicate boards, so the unit is left
            // unpowered before the next prompt.
            this.RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Thread.Sleep(100);
            this.TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            Thread.Sleep(100);
            // Both dialogs map Yes to another unit and Cancel to leaving the loop. No closes the
            // form and falls through to return false.
            if (this.error)
            {
                string text1 = "Špatné iPLC !!!\r\n Chcete pokračovat výrobou dalšího iPLC? ";
                string caption1 = "Výrobní test";
                MessageBoxButtons buttons1 = MessageBoxButtons.YesNoCancel;
                DialogResult dialogResult1 = MessageBox.Show(text1, caption1, buttons1, MessageBoxIcon.Asterisk);
                if (dialogResult1 == DialogResult.No)
                    this.Close();
                else if (dialogResult1 == DialogResult.Yes)
                    return true;
                else if (dialogResult1 == DialogResult.Cancel)
                    return false;
            }
            else
            {
                string text2 = "iPLC bylo otestováno!\r\n Chcete pokračovat výrobou dalšího iPLC? ";
                string caption2 = "Výrobní test";
                MessageBoxButtons buttons2 = MessageBoxButtons.YesNoCancel;
                DialogResult dialogResult2 = MessageBox.Show(text2, caption2, buttons2, MessageBoxIcon.Asterisk);
                if (dialogResult2 == DialogResult.No)
                    this.Close();
                else if (dialogResult2 == DialogResult.Yes)
                    return true;
                else if (dialogResult2 == DialogResult.Cancel)
                    return false;
            }
            // Reached after No or any other dialog result.
            return false;
        }
        /// <summary>
        /// Passes when the configured address answers ping again after the unit restarts.
        /// </summary>
        private void WaitResetModule(TreeNode node)
        {
            string address = this.findsetting.FindValueOf("iPLCIP");
            Ping ping = new Ping();
            int num = 0;
            // The first probe uses a 1000 ms timeout; each retry uses 900 ms plus a 1 s pause, so
            // up to 30 retries give roughly a minute in all.
            PingReply reply = ping.Send(address, 1000);
            this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC wait for watch dog reset...\r\n");
            // The non-short-circuit & evaluates both sides, which are plain comparisons, so the
            // result matches &&.
            while (reply.Status != IPStatus.Success & num < 30)
            {
                ++num;
                reply = ping.Send(address, 900);
                Thread.Sleep(1000);
            }
            // Pass requires a successful reply obtained before the retry counter reached 30.
            if (reply.Status == IPStatus.Success && num < 30)
            {
                this.Writeprotocol("WATCHDOG", "Watchdog test ", "OK");
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC watch dog reset :  OK \r\n");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                this.Writeprotocol("WATCHDOG", "Watchdog test ", "BAD");
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC watch dog reset :  ERROR \r\n");
                node.Checked = false;
                node.BackColor = Color.Red;
                this.ShowError();
            }
        }
        /// <summary>
        /// Runs the discovery program from the FindBECKIP setting and waits for it to exit. It then
        /// takes the unit's address from the clipboard text, so the tool must leave the address
        /// there.
        /// </summary>
        private void FindmoduleIP(TreeNode node)
        {
            this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");
            string str1 = this.findsetting.FindValueOf("FindBECKIP");
            string arguments = "";
            Process process1 = new Process();
            process1.StartInfo.FileName = str1;
            process1.StartInfo.Arguments = arguments;
            // The tool runs in the directory held in FormStart.SAVEDATA[3].
            process1.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            process1.EnableRaisingEvents = true;
            process1.Start();
            process1.WaitForExit();
            // Whatever text is on the clipboard becomes moduleip unchecked apart from the subnet
            // test below.
            string text = Clipboard.GetText();
            this.moduleip = text;
            this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC founded on : " + text + "\r\n");
            // An address outside the expected subnet prefix is recorded as a failure that needs
            // manual reconfiguration. The node is still coloured green below, and moduleip keeps
            // the found value.
            if (!text.Contains("192.168.1"))
            {
                string str2 = "Je nutné procesorou desku ručně přenastavit (nevhodná IP: " + text + " ) \r\n Pomocí ChipTool nastavte DHCP.";
                this.ShowError(str2);
            }
            node.Checked = false;
            node.BackColor = Color.LightGreen;
        }
        /// <summary>
        /// Same clipboard hand-off as FindmoduleIP, using the FindBECKMAC tool; the result is not
        /// validated here.
        /// </summary>
        private void FindmoduleMAC()
        {
            this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");
            string str1 = this.findsetting.FindValueOf("FindBECKMAC");
            string arguments = "";
            Process process1 = new Process();
            process1.StartInfo.FileName = str1;
            process1.StartInfo.Arguments = arguments;
            process1.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            process1.EnableRaisingEvents = true;
            process1.Start();
            process1.WaitForExit();
            string text = Clipboard.GetText();
            this.macaddress = text;
            this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC MAC address : " + text + "\r\n");
        }
        /// <summary>
        /// Empties the unit's FTP directory. It first tries the "ftp" login; if listing fails, it
        /// tries the second credential pair, deletes with that pair, power-cycles the unit and
        /// rediscovers its address.
        /// </summary>
        private void DeleteFiles(TreeNode node)
        {
            // FTPGetFileList overwrites error, so the earlier state is saved and ORed back at the
            // end.
            bool errorbefore = this.error;
            try
            {
                // A failed listing sets error and is the only signal used to choose the second
                // login.
                this.FTPGetFileList(this.filelist, "ftp", "ftp");
                if (this.error)
                {
                    // A listing refused by both logins leaves the node unchecked without colour,
                    // and error stays true.
                    this.FTPGetFileList(this.filelist, "<ftp-user>", "<ftp-password>");
                    if (this.error)
                    {
                        node.Checked = false;
                    }
                    else
                    {
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        this.error = false;
                        foreach (string server in this.filelist)
                            this.FTPDeleteFile(server, "<ftp-user>", "<ftp-password>");
                    }
                    // The power cycle and rediscovery run whether or not the second login
                    // succeeded.
                    this.RestartModule();
                    this.FindmoduleIP(this.treeView1.Nodes[1]);
                }
                else
                {
                    // Every listed name is deleted with the first login; any single failure sets
                    // error.
                    foreach (string server in this.filelist)
                        this.FTPDeleteFile(server, "ftp", "ftp");
                    if (this.error)
                    {
                        node.Checked = false;
                    }
                    else
                    {
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        this.error = false;
                    }
                }
            }
            catch
            {
            }
            // Exceptions inside are swallowed, so only the flag reports the outcome.
            this.error = errorbefore | this.error;
        }
        /// <summary>
        /// Uploads every top-level file of a fixed test directory with the "ftp" login and records
        /// one protocol line for the whole set.
        /// </summary>
        private void UploadTestFiles(TreeNode node)
        {
            bool errorbefore = this.error;
            string str = "L:\\WORK-Elektro\\GALSAVEL\\programovani\\iPLC\\power_beck\\miniPLC";
            bool chybauploadu = false;
            foreach (string file in Directory.GetFiles(str))
            {
                this.FTPUploadfile(file, "ftp", "ftp");
                // FTPUploadfile resets error at each call, so failures are accumulated here. For
                // example, if file 2 of 3 fails, error is false again after file 3 but
                // chybauploadu stays true.
                chybauploadu = chybauploadu || this.error;
            }
            this.error = this.error || chybauploadu;
            if (!this.error)
            {
                this.Writeprotocol("FILES", "Upload test files from " + str, "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                this.Writeprotocol("FILES", "Upload test files " + str, "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                this.ShowError();
            }
            // Restores a failure recorded by an earlier step.
            this.error = errorbefore | this.error;
        }
        /// <summary>
        /// Replaces the unit's files with the final project using the second credential pair, then
        /// power-cycles the unit so it starts with them.
        /// </summary>
        private void UploadFinalFiles(TreeNode node)
        {
            string str = "L:\\WORK-Elektro\\GALSAVEL\\programovani\\iPLC\\power_beck\\_clean_project_mini_PLC";
            bool errorbefore = this.error;
            // Lists into filelist; the delete loop then reads that field.
            this.FTPGetFileList(this.filelist, "<ftp-user>", "<ftp-password>");
            foreach (string server in this.filelist)
                this.FTPDeleteFile(server, "<ftp-user>", "<ftp-password>");
            // Any delete failure seeds the upload result, so the protocol shows BAD even if every
            // upload succeeds.
            bool chybauploadu = this.error;
            foreach (string file in Directory.GetFiles(str))
            {
                this.FTPUploadfile(file, "<ftp-user>", "<ftp-password>");
                chybauploadu = chybauploadu || this.error;
            }
            this.error = errorbefore | this.error | chybauploadu;
            // The protocol status reflects only the deletes and uploads in this call, not earlier
            // failures.
            this.Writeprotocol("FILES", "Upload final files from " + str, chybauploadu ? "BAD" : "OK");
            this.RestartModule();
        }
        /// <summary>
        /// Sends one local file to the root of the unit's drive by FTP STOR, streaming it in
        /// 2048-byte chunks. It resets error first and sets it, through ShowError, only on failure,
        /// so error reports just this file.
        /// </summary>
        private void FTPUploadfile(string filetoupload, string user, string password)
        {
            // Clearing here also drops any failure from before this call; callers keep their own
            // copy.
            this.error = false;
            try
            {
                FileInfo fileInfo = new FileInfo(filetoupload);
                // Only the file name is used, so files from different local folders with the same
                // name land on the same remote path.
                FtpWebRequest webRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + this.moduleip + "/A:/" + fileInfo.Name));
                webRequest.Credentials = (ICredentials)new NetworkCredential(user, password);
                webRequest.KeepAlive = false;
                webRequest.Timeout = 5000;
                webRequest.Method = "STOR";
                webRequest.UseBinary = true;
                // The declared length must match the bytes written by the loop below.
                webRequest.ContentLength = fileInfo.Length;
                int num1 = 2048;
                byte[] buffer = new byte[num1];
                Thread.Sleep(200);
                FileStream fileStream = fileInfo.OpenRead();
                Thread.Sleep(200);
                Stream requestStream = webRequest.GetRequestStream();
                int num2;
                // Read returns 0 only at end of file, so the last partial chunk is written with
                // its actual length.
                while ((num2 = fileStream.Read(buffer, 0, num1)) != 0)
                    requestStream.Write(buffer, 0, num2);
                requestStream.Close();
                fileStream.Close();
                this.TbLog.AppendText(DateTime.Now.ToString() + " Uploading file OK : " + filetoupload.ToString() + "\r\n");
            }
            catch
            {
                this.TbLog.AppendText(DateTime.Now.ToString() + " Uploading file ERROR : " + filetoupload.ToString() + "\r\n");
                this.ShowError();
            }
        }
        /// <summary>
        /// Lists the unit's directory with NLST and stores the names in the filelist field. Success
        /// sets error to false and any exception sets it to true; callers use this to choose
        /// credentials.
        /// </summary>
        private void FTPGetFileList(string[] FTPFileList, string user, string password)
        {
            FtpWebRequest ftpWebRequest;
            try
            {
                // A 1 s timeout makes a refused or silent server fail fast.
                ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + this.moduleip + "//A:"));
                ftpWebRequest.Credentials = (ICredentials)new NetworkCredential(user, password);
                ftpWebRequest.Timeout = 1000;
                ftpWebRequest.KeepAlive = true;
                ftpWebRequest.Method = "NLST";
                ftpWebRequest.UseBinary = true;
                ftpWebRequest.UsePassive = true;
                using (FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        // Empty entries are removed, so a trailing CRLF does not produce an empty
                        // name for the delete loops.
                        this.filelist = streamReader.ReadToEnd().Split(new string[1]
                        {
              "\r\n"
                        }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string text in this.filelist)
                            this.TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : " + text + "\r\n");
                    }
                }
                // Reached only when the listing was read completely.
                this.error = false;
            }
            catch
            {
                this.TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : READING ERROR \r\n");
                this.error = true;
            }
            ftpWebRequest = (FtpWebRequest)null;
        }
        /// <summary>
        /// Deletes one listed name. Failure sets error, but success never clears it, so a loop of
        /// deletes reports any single failure.
        /// </summary>
        private void FTPDeleteFile(string filename, string user, string password)
        {
            try
            {
                // The name is appended directly after the drive part, in the form NLST returned
                // it.
                FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + this.moduleip + "//A:" + filename));
                ftpWebRequest.Credentials = (ICredentials)new NetworkCredential(user, password);
                ftpWebRequest.Method = "DELE";
                FtpWebResponse response = (FtpWebResponse)ftpWebRequest.GetResponse();
                response.Close();
                ftpWebRequest = (FtpWebRequest)null;
                this.TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + "|OK|\r\n");
            }
            catch
            {
                this.TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + "|ERROR|\r\n");
                this.error = true;
            }
        }
        /// <summary>
        /// Runs the whole session inside Load, so the form only becomes interactive through
        /// DoEvents and dialogs until Start returns.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            this.Start();
        }
        /// <summary>
        /// The Modbus connection is released when the form closes.
        /// </summary>
        private void FormUI010_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.MODBUS.Close();
        }
        /// <summary>
        /// Powers channel 1 at 24 V with a 0.5 A limit and waits 8 s for the unit to settle. It
        /// then reads the channel's power and passes only inside the open range of 2.0 to 4.1 W.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            this.RIGOLDP832A.writeLine(":INST CH1");
            Thread.Sleep(100);
            this.RIGOLDP832A.writeLine(":CURR 0.5");
            Thread.Sleep(100);
            this.RIGOLDP832A.writeLine(":VOLT 24");
            Thread.Sleep(100);
            this.RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(100);
            this.TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH1,24V,0.5A,ON\r\n");
            // Lets the unit's consumption settle before the measurement.
            Thread.Sleep(8000);
            this.RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            try
            {
                this.minpower = Convert.ToDouble(this.RIGOLDP832A.readLine().Replace(".", ","));
                // Both bounds are exclusive: exactly 2.0 W or 4.1 W fails.
                if (this.minpower > 2.0 && this.minpower < 4.1)
                {
                    this.Writeprotocol("POWER", "Power test: " + this.minpower.ToString() + " (2.0W - 4.1W) ", "OK");
                    this.TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + this.minpower.ToString() + "W \t\t|OK|\r\n");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                }
                else
                {
                    this.Writeprotocol("POWER", "Power test: " + this.minpower.ToString() + " (2.0W - 4.1W) ", "BAD");
                    this.TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + this.minpower.ToString() + "W \t\t|BAD|\r\n");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    this.ShowError();
                }
            }
            catch
            {
                this.Writeprotocol("POWER", "Power test: " + this.minpower.ToString() + " (2.0W - 4.1W) ", "BAD");
                this.TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + this.minpower.ToString() + "W \t\t|BAD|\r\n");
                this.ShowError();
            }
        }
        /// <summary>
        /// Checks one unit port through the PC serial line named in settings. It passes only when
        /// testcom answered the marker whose number equals PLCport; for example, port 3 passes only
        /// if code 3 came back.
        /// </summary>
        private bool testKomunikace(int PLCport, string PCcom, TreeNode node)
        {
            // Output is switched on again and given 8 s to settle before each of the four port
            // checks, so the Communication node takes at least 32 s.
            this.RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n");
            Thread.Sleep(8000);
            this.com1 = 0;
            // Blocks for up to 12 s per read while waiting for the unit's request.
            this.com1 = this.testcom(PLCport, PCcom);
            string str = "Chyba komunikace:\r\n\n";
            switch (this.com1)
            {
                case 0:
                    str += "COM - netestován\r\n";
                    break;
                case 1:
                    str += "COM - OK\r\n";
                    break;
                case 2:
                    str += "kabel COM je špatně zapojen\r\n";
                    break;
                case 3:
                    str += "kabel COM je špatně zapojen\r\n";
                    break;
                case 4:
                    str += "kabel COM je špatně zapojen\r\n";
                    break;
                case 5:
                    str += "COM - nemá připojen kabel označený názvem COM nebo NEKOMUNIKUJE\r\n";
                    break;
            }
            string str1 = str + " Otestovat Znovu ? ";
            // Any other code, including 5 for a silent line, marks the node red and fails the
            // unit.
            if (this.com1 == PLCport)
            {
                this.Writeprotocol("COM", PLCport.ToString() + " communication test ", "OK");
                this.TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " OK\r\n");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            this.Writeprotocol("COM", PLCport.ToString() + " communication test ", "BAD");
            this.TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " ERROR\r\n");
            node.BackColor = Color.Red;
            node.Checked = false;
            this.ShowError();
            return false;
        }
        /// <summary>
        /// Opens the named port at 9600 8N1 and reads bytes, accumulating them as uppercase hex,
        /// until one of four fixed request markers appears. It writes the matching fixed reply and
        /// returns that marker's code 1 to 4, or 5 if reading fails.
        /// </summary>
        private int testcom(int port, string com)
        {
            // The port is left open only by an earlier call that did not reach its own Close.
            if (this.test.IsOpen)
                this.test.Close();
            try
            {
                this.test.PortName = com;
                this.test.BaudRate = 9600;
                this.test.DataBits = 8;
                this.test.Parity = Parity.None;
                this.test.StopBits = StopBits.One;
                this.test.WriteBufferSize = 30000;
                // ReadByte throws after 12 s of silence, which ends the loop below with code 5.
                this.test.ReadTimeout = 12000;
                this.test.Open();
                this.Writelog("Port " + com + " otevřen.");
            }
            catch (Exception ex)
            {
                this.ShowError("Nebylo možné port " + com + " otevřít" + ex.ToString());
            }
            // Default result when no marker is matched or reading fails.
            int num1 = 5;
            string str1 = "";
            string str2;
            // Each byte adds two hex characters; the loop continues until some marker is present
            // and at least 16 characters, 8 bytes, have arrived. A port that failed to open makes
            // ReadByte throw, which also gives 5.
            do
            {
                try
                {
                    // A byte 10 is appended as "0A", so the markers are compared in that uppercase
                    // two-digit form.
                    int num2 = (int)this.test.ReadByte();
                    str2 = string.Format("{0:X2}", (object)num2);
                    str1 += str2;
                }
                catch
                {
                    // Breaks out on timeout or closed port; reading failure wins over any partial
                    // data.
                    num1 = 5;
                    break;
                }
            }
            while ((str1.IndexOf("0103000A", 0) <= -1 || str1.Length < 16) && (str1.IndexOf("0103000B", 0) <= -1 || str1.Length < 16) && (str1.IndexOf("0103000C", 0) <= -1 || str1.Length < 16) && (str1.IndexOf("0103000D", 0) <= -1 || str1.Length < 16));
            // The four checks are independent, so if several markers are present, each matching
            // reply is sent and the last one decides the code.
            if (str1.IndexOf("0103000A", 0) > -1)
            {
                byte[] buffer = new byte[7]
                {
          (byte) 1,
          (byte) 3,
          (byte) 2,
          (byte) 0,
          (byte) 1,
          (byte) 121,
          (byte) 132
                };
                this.test.Write(buffer, 0, buffer.Length);
                num1 = 1;
            }
            if (str1.IndexOf("0103000B", 0) > -1)
            {
                byte[] buffer = new byte[7]
                {
          (byte) 1,
          (byte) 3,
          (byte) 2,
          (byte) 0,
          (byte) 2,
          (byte) 57,
          (byte) 133
                };
                this.test.Write(buffer, 0, buffer.Length);
                num1 = 2;
            }
            if (str1.IndexOf("0103000C", 0) > -1)
            {
                byte[] buffer = new byte[7]
                {
          (byte) 1,
          (byte) 3,
          (byte) 2,
          (byte) 0,
          (byte) 3,
          (byte) 248,
          (byte) 69
                };
                this.test.Write(buffer, 0, buffer.Length);
                num1 = 3;
            }
            if (str1.IndexOf("0103000D", 0) > -1)
            {
                byte[] buffer = new byte[7]
                {
          (byte) 1,
          (byte) 3,
          (byte) 2,
          (byte) 0,
          (byte) 4,
          (byte) 185,
          (byte) 135
                };
                this.test.Write(buffer, 0, buffer.Length);
                num1 = 4;
            }
            try
            {
                this.test.Close();
            }
            catch (Exception ex)
            {
                this.ShowError("Nebylo možné port " + com + " zavřít" + ex.ToString());
            }
            // Returned as 1 to 4 only when a marker was found.
            return num1;
        }
        /// <summary>
        /// Power-cycles the unit through channel 1: 5 s off, then 8 s after switching on for it to
        /// boot, about 13 s in all.
        /// </summary>
        private void RestartModule()
        {
            this.RIGOLDP832A.writeLine(":OUTP CH1,OFF\r\n");
            Thread.Sleep(100);
            this.TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            Thread.Sleep(5000);
            this.RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n");
            Thread.Sleep(100);
            this.TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON\r\n");
            Thread.Sleep(8000);
        }
        /// <summary>
        /// Relies on the operator's answer; No fails the unit.
        /// </summary>
        private void TestBeeper(TreeNode node)
        {
            string text = "Byl slyšet pípák?";
            string caption = "Test Beeper";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            if (MessageBox.Show(text, caption, buttons, MessageBoxIcon.Asterisk) == DialogResult.Yes)
            {
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                this.Writeprotocol("BEEPER", "Beeper test ", "OK");
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  OK \r\n");
            }
            else
            {
                this.Writeprotocol("BEEPER", "Beeper test ", "BAD");
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  ERROR \r\n");
                node.BackColor = Color.Red;
                node.Checked = false;
                this.ShowError();
            }
        }
        /// <summary>
        /// The first dialog only prompts the manual button and LED check, so its answer is not
        /// used. The power cycle then shows whether the clock kept the value set by hand.
        /// </summary>
        private void ManualSetRTC(TreeNode node)
        {
            string text = "Zkontrolujte:\r\n- Funkčnost tlačítek nastavením data a času.\r\n- Podsvit tlačítek (MODRÉ)\r\n- Kontrola user LED";
            string caption1 = "Výrobní test";
            MessageBoxButtons buttons1 = MessageBoxButtons.YesNo;
            MessageBox.Show(text, caption1, buttons1, MessageBoxIcon.Asterisk);
            this.RestartModule();
            string text1 = "Zkontrolujte nastavení data a času.\r\n Je datum a čas v pořádku?";
            string caption2 = "Kontrola";
            // Only an explicit No fails the step.
            if (MessageBox.Show(text1, caption2, buttons1, MessageBoxIcon.Asterisk) == DialogResult.No)
            {
                node.BackColor = Color.Red;
                node.Checked = false;
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC RTC :  ERROR \r\n");
                this.Writeprotocol("RTC", "RTC test", "BAD");
                this.ShowError();
            }
            else
            {
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC RTC :  OK \r\n");
                this.Writeprotocol("RTC", "RTC test", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
        }
        /// <summary>
        /// Records a failure without a dialog or protocol line. Unchecking every node makes Test
        /// skip all remaining steps.
        /// </summary>
        private void ShowError()
        {
            foreach (TreeNode node in this.treeView1.Nodes)
                node.Checked = false;
            this.error = true;
        }
        /// <summary>
        /// Opens the PC ports named par_com3 and par_com4 and answers every frame they receive
        /// while the operator judges the four communication LEDs. Only the operator's answer
        /// decides the result; both ports are closed afterwards.
        /// </summary>
        private void TestLED(TreeNode node)
        {
            this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC LED Test ...\r\n");
            // A newly created port is never open, so the configuration branch always runs.
            SerialPort serialPort1 = new SerialPort();
            if (!serialPort1.IsOpen)
            {
                serialPort1.PortName = this.findsetting.FindValueOf("par_com3");
                serialPort1.BaudRate = 9600;
                serialPort1.DataBits = 8;
                serialPort1.Parity = Parity.None;
                serialPort1.StopBits = StopBits.One;
                serialPort1.WriteBufferSize = 30000;
                serialPort1.Close();
                serialPort1.Open();
                serialPort1.DiscardOutBuffer();
                serialPort1.DiscardInBuffer();
                serialPort1.ReadTimeout = 50;
            }
            else
            {
                serialPort1.Close();
                serialPort1.Open();
            }
            // Handlers run on a serial-port worker thread and keep answering until Close below.
            serialPort1.DataReceived += new SerialDataReceivedEventHandler(this.testkontrola3);
            SerialPort serialPort2 = new SerialPort();
            if (!serialPort2.IsOpen)
            {
                serialPort2.PortName = this.findsetting.FindValueOf("par_com4");
                serialPort2.BaudRate = 9600;
                serialPort2.DataBits = 8;
                serialPort2.Parity = Parity.None;
                serialPort2.StopBits = StopBits.One;
                serialPort2.WriteBufferSize = 30000;
                serialPort2.Close();
                serialPort2.Open();
                serialPort2.DiscardOutBuffer();
                serialPort2.DiscardInBuffer();
                serialPort2.ReadTimeout = 50;
            }
            else
            {
                serialPort2.Close();
                serialPort2.Open();
            }
            serialPort2.DataReceived += new SerialDataReceivedEventHandler(this.testkontrola4);
            string text = "Blikají všechny 4 komunikační diody?";
            string caption = "Test LED";
            // Yes leaves the node's colour unchanged; only No marks it red.
            if (MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
            {
                node.Checked = false;
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  OK \r\n");
                this.Writeprotocol("COM LED", "Comm LED test", "OK");
            }
            else
            {
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  ERROR \r\n");
                this.Writeprotocol("COM LED", "Comm LED test", "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                this.ShowError();
            }
            // Closing stops further DataReceived callbacks from these ports.
            serialPort1.Close();
            serialPort2.Close();
        }
        /// <summary>
        /// On any received data, it waits 40 ms for the rest of the frame, discards it and writes
        /// the same reply testcom sends for code 1. Exceptions are swallowed because the handler
        /// runs on a worker thread.
        /// </summary>
        private void testkontrola1(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                Thread.Sleep(40);
                serialPort.ReadExisting();
                byte[] buffer = new byte[7]
                {
          (byte) 1,
          (byte) 3,
          (byte) 2,
          (byte) 0,
          (byte) 1,
          (byte) 121,
          (byte) 132
                };
                serialPort.Write(buffer, 0, buffer.Length);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same as testkontrola1 but writes testcom's reply for code 2.
        /// </summary>
        private void testkontrola2(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                Thread.Sleep(40);
                serialPort.ReadExisting();
                byte[] buffer = new byte[7]
                {
          (byte) 1,
          (byte) 3,
          (byte) 2,
          (byte) 0,
          (byte) 2,
          (byte) 57,
          (byte) 133
                };
                serialPort.Write(buffer, 0, buffer.Length);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Attached to the par_com3 port in TestLED; it answers with testcom's reply for code 3.
        /// </summary>
        private void testkontrola3(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                Thread.Sleep(40);
                serialPort.ReadExisting();
                byte[] buffer = new byte[7]
                {
          (byte) 1,
          (byte) 3,
          (byte) 2,
          (byte) 0,
          (byte) 3,
          (byte) 248,
          (byte) 69
                };
                serialPort.Write(buffer, 0, buffer.Length);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Attached to the par_com4 port in TestLED; it answers with testcom's reply for code 4.
        /// </summary>
        private void testkontrola4(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                Thread.Sleep(40);
                serialPort.ReadExisting();
                byte[] buffer = new byte[7]
                {
          (byte) 1,
          (byte) 3,
          (byte) 2,
          (byte) 0,
          (byte) 4,
          (byte) 185,
          (byte) 135
                };
                serialPort.Write(buffer, 0, buffer.Length);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Sends the protocol and log text to the server under every scanned board's code, uploads
        /// the final files and asks the operator to confirm the display. If labels are still
        /// enabled, it offers a label print.
        /// </summary>
        private void FinalTest(TreeNode node)
        {
            // The text is sent before the final upload and display check, so their protocol lines
            // are not in the copy sent to the server.
            this.SERVER.SENDPROTOCOLANDLOG(this.DPSmainserialnumber, "protocol", this.TbProtocol.Text, this.error);
            this.SERVER.SENDPROTOCOLANDLOG(this.DPSmainserialnumber, "log", this.TbLog.Text, this.error);
            this.SERVER.SENDPROTOCOLANDLOG(this.DPSplcserialnumber, "protocol", this.TbProtocol.Text, this.error);
            this.SERVER.SENDPROTOCOLANDLOG(this.DPSplcserialnumber, "log", this.TbLog.Text, this.error);
            if (this.LCD_displej)
            {
                this.SERVER.SENDPROTOCOLANDLOG(this.DPSledserialnumber, "protocol", this.TbProtocol.Text, this.error);
                this.SERVER.SENDPROTOCOLANDLOG(this.DPSledserialnumber, "log", this.TbLog.Text, this.error);
            }
            // The final upload targets the configured address instead of the one discovered
            // earlier.
            this.moduleip = this.findsetting.FindValueOf("iPLCIP");
            // Uses node 8, the same node this method colours.
            this.UploadFinalFiles(this.treeView1.Nodes[8]);
            string text = "Zkontrolujte na displeji: MENU DEFINITION MISSING";
            string caption1 = "Final test";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            if (MessageBox.Show(text, caption1, buttons, MessageBoxIcon.Asterisk) == DialogResult.Yes)
            {
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                this.Writeprotocol("FINAL SET", "Final test ", "OK");
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  OK \r\n");
            }
            else
            {
                this.Writeprotocol("FINAL SET", "Final test ", "BAD");
                this.TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  ERROR \r\n");
                node.BackColor = Color.Red;
                node.Checked = false;
                this.ShowError();
            }
            // Once the operator declines a label, the question is not asked again in this session.
            if (!FormStart.printOKlabel)
                return;
            string text1 = "Chcete vytisknout označovací štítek?";
            string caption2 = "Označovací štítek";
            // Yes prints the label; No clears FormStart.printOKlabel for the rest of the session.
            if (MessageBox.Show(text1, caption2, buttons, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                this.PrintInfoLabel();
            else
                FormStart.printOKlabel = false;
        }
        /// <summary>
        /// Queries the product's component list, its firmware data and the scanned board's info.
        /// The board is suitable when its component id, field 1 of the info reply's second line,
        /// equals field 0 of any component line. Any exception, such as a short reply, counts as
        /// unsuitable.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku, string DPSserial)
        {
            try
            {
                string[] strArray1 = this.SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[2]
                {
          "\r\n",
          "\n"
                }, StringSplitOptions.None);
                // Element 0 of each reply is blanked so the loops ignore the first line.
                strArray1[0] = "";
                string[] strArray2 = this.SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[2]
                {
          "\r\n",
          "\n"
                }, StringSplitOptions.None);
                strArray2[0] = "";
                string[] strArray3 = this.SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSserial, "").Split(new string[2]
                {
          "\r\n",
          "\n"
                }, StringSplitOptions.None);
                strArray3[0] = "";
                // For example, component lines "A12;x" and "B7;y" with board info line "123;B7"
                // match the second entry and return true.
                foreach (string str in strArray1)
                {
                    if (str != "" && str.Split(';')[0] == strArray3[1].Split(';')[1])
                        return true;
                }
                // With no match, a hint is shown for each component line whose field 1 equals
                // field 6 of the firmware reply's second line.
                foreach (string str in strArray1)
                {
                    if (str != "" && str.Split(';')[1] == strArray2[1].Split(';')[6])
                        MessageBox.Show("Musí být použita deska: " + strArray2[1].Split(';')[6]);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Opens the clicked picture's file through the shell; senders that are not PictureBox are
        /// ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pictureBox = sender as PictureBox;
            if (pictureBox == null)
                return;
            Process.Start(pictureBox.ImageLocation);
        }
        /// <summary>
        /// Starts a fresh report for the next unit: the log is emptied and the protocol gets its
        /// header and tester name.
        /// </summary>
        private void createprotokol()
        {
            this.TbLog.Clear();
            this.TbLog.Refresh();
            this.TbProtocol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
            this.TbProtocol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");
        }
        /// <summary>
        /// Appends a timestamped log line and pumps messages so it shows while the UI thread is
        /// busy.
        /// </summary>
        private void Writelog(string message)
        {
            this.TbLog.Refresh();
            this.TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            this.TbLog.Refresh();
        }
        /// <summary>
        /// Writes one protocol line with the status column aligned, padding "fce: message" to 70
        /// characters before "|status|".
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            this.TbLog.Refresh();
            string str1 = fce + ": " + message;
            // For example, "BEEPER: Beeper test " is 20 characters, so 50 spaces follow. Text
            // longer than 70 makes num negative and is written without padding or truncation.
            int num = 70 - str1.Length;
            string str2 = str1;
            for (int index = 0; index < num; ++index)
                str2 += " ";
            this.TbProtocol.AppendText(DateTime.Now.ToString() + " " + str2 + "|" + Status + "|\r\n");
            Application.DoEvents();
        }
        /// <summary>
        /// Opens the SCPI connection on port 5555 and checks the *IDN? identification reply for the
        /// expected model. It then presets channel 1 to 24 V and a 1 A limit without switching the
        /// output on.
        /// </summary>
        private void StartTestRigol()
        {
            this.RIGOLDP832A.Connect(this.findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            // The identification query's reply is read immediately after the write.
            this.RIGOLDP832A.writeLine("*IDN?");
            if (this.RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                this.Writelog("Power source RigolDP832 connected.");
                // A failed identification only logs and shows a message; the session continues.
                this.RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                this.RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                this.RIGOLDP832A.writeLine(":VOLT 24");
                Thread.Sleep(100);
            }
            else
            {
                this.TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }
        /// <summary>
        /// Reports the first failure of a unit. It shows a dialog that offers an error label,
        /// appends the message to the protocol, then unchecks every node and sets error. While
        /// error is already true, it returns at once, so later messages are neither shown nor
        /// written.
        /// </summary>
        private void ShowError(string chyba)
        {
            // This early return also skips the protocol line and node reset.
            if (this.error)
                return;
            FormWhatDoNext formWhatDoNext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
            formWhatDoNext.ShowDialog();
            switch (FormStart.returnvalue)
            {
                case 1:
                    // Padding to 130 guarantees both substrings exist. For example, a 40-character
                    // message gives line one as the message plus 20 spaces and line two as 70
                    // spaces. Beyond 130 characters, the label drops the rest.
                    chyba = chyba.PadRight(130, ' ');
                    string typechyba = "ERROR: ";
                    string chyba2 = chyba.Substring(0, 60);
                    string chyba3 = chyba.Substring(60, 70);
                    string jmeno = FormStart.uzivatelJmeno;
                    string dateandtime = DateTime.Now.ToString();
                    string mainserial = this.DPSmainserialnumber;
                    string serial = this.DPSmainserialnumber;
                    string status = "ERROR";
                    string copies_quantity = "1";
                    string printername = FormStart.printerNAME;
                    new PrintLabelviamng().Print(typechyba, chyba2, chyba3, jmeno, dateandtime, mainserial, serial, status, copies_quantity, printername);
                    break;
                case 3:
                    break;
            }
            // After choice 1, this line shows the padded text.
            this.TbProtocol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
            foreach (TreeNode node in this.treeView1.Nodes)
                node.Checked = false;
            this.error = true;
        }
        /// <summary>
        /// Removes all MAC pairings stored for the main and processor boards, then pairs the
        /// discovered MAC with the processor board. Only the pairing reply's first line decides
        /// success.
        /// </summary>
        private void EvidenceMAC()
        {
            this.datafromserver = this.SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + this.DPSmainserialnumber, "").Split(new string[2]
            {
        "\r\n",
        "\n"
            }, StringSplitOptions.None);
            this.Writelog("Proběhlo smazání všech MAC u MainDPS " + this.DPSmainserialnumber);
            this.datafromserver = this.SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + this.DPSplcserialnumber, "").Split(new string[2]
            {
        "\r\n",
        "\n"
            }, StringSplitOptions.None);
            this.Writelog("Proběhlo smazání všech MAC u PLCDPS " + this.DPSplcserialnumber);
            // The MAC is appended to the query unencoded, exactly as the discovery tool left it.
            this.datafromserver = this.SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_dps_mac&vyrobni_cislo_dps=" + this.DPSplcserialnumber + "&mac_adresa=" + this.macaddress, "").Split(new string[2]
            {
        "\r\n",
        "\n"
            }, StringSplitOptions.None);
            // A first line containing OK counts as success; anything else goes through
            // ShowError(string).
            if (this.datafromserver[0].Contains("OK") && this.datafromserver[0] != null)
            {
                this.Writelog("Přiřazení MAC proběhlo. MAC:" + this.macaddress);
                this.Writeprotocol("MAC", this.macaddress, "OK");
            }
            else
            {
                this.Writelog("Přiřazení MAC se nezdařilo. MAC:" + this.macaddress);
                this.Writeprotocol("MAC", this.macaddress, "ERROR");
                this.ShowError("Přiřazení MAC se nezdařilo. MAC:" + this.macaddress);
            }
        }
        /// <summary>
        /// Prints a TESTED label with the product id, both board codes, the tester, the time and
        /// the MAC.
        /// </summary>
        private void PrintInfoLabel()
        {
            string typechyba = "PN:" + FormStart.moduleID;
            string chyba2 = "Otestováno";
            string chyba3 = "MainDPS:" + this.DPSmainserialnumber + " + PlcDPS:" + this.DPSplcserialnumber;
            string jmeno = FormStart.uzivatelJmeno;
            string dateandtime = DateTime.Now.ToString();
            // Takes the last six characters of the MAC, for example "AABBCCDDEEFF" gives "DDEEFF";
            // a MAC shorter than six characters makes Substring throw.
            string mainserial = this.macaddress.Substring(this.macaddress.Length - 6, 6);
            string serial = "MAC " + this.macaddress;
            string status = "TESTED";
            string copies_quantity = "1";
            string printername = FormStart.printerNAME;
            new PrintLabelviamng().Print(typechyba, chyba2, chyba3, jmeno, dateandtime, mainserial, serial, status, copies_quantity, printername);
        }
        /// <summary>
        /// Reads product parameter 29 for FormStart.moduleID and decides from its first line
        /// whether a display board is fitted.
        /// </summary>
        private void FindPeriferie(string idvyrobku)
        {
            this.datafromserver = this.SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=29", "").Split(new string[2]
            {
        "\r\n",
        "\n"
            }, StringSplitOptions.None);
            this.Writelog("LCD - parametr 29: " + this.datafromserver[0]);
            // Display is assumed unless the marker text appears; an empty reply therefore means a
            // display board.
            this.LCD_displej = this.datafromserver[0].IndexOf("bez displeje") < 0;
        }
        /// <summary>
        /// Disposes the designer container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the layout: the step tree with a picture panel above the log and protocol boxes.
        /// The order of the ten tree nodes fixes the indexes Test uses, and the Load and FormClosed
        /// handlers are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            TreeNode treeNode1 = new TreeNode("Power test");
            TreeNode treeNode2 = new TreeNode("Find module");
            TreeNode treeNode3 = new TreeNode("Delete files");
            TreeNode treeNode4 = new TreeNode("Upload test files");
            TreeNode treeNode5 = new TreeNode("WatchDog test");
            TreeNode treeNode6 = new TreeNode("Beeper");
            TreeNode treeNode7 = new TreeNode("Communication");
            TreeNode treeNode8 = new TreeNode("Set RTC");
            TreeNode treeNode9 = new TreeNode("Upload final files");
            TreeNode treeNode10 = new TreeNode("Save protocol");
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormE1_IPLC301));
            this.TbLog = new TextBox();
            this.splitContainer1 = new SplitContainer();
            this.splitContainer3 = new SplitContainer();
            this.treeView1 = new TreeView();
            this.pictureBox1 = new PictureBox();
            this.splitContainer2 = new SplitContainer();
            this.TbProtocol = new TextBox();
            ((ISupportInitialize)this.splitContainer1).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((ISupportInitialize)this.splitContainer3).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            ((ISupportInitialize)this.splitContainer2).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            this.TbLog.Dock = DockStyle.Fill;
            this.TbLog.Location = new Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new Size(387, 264);
            this.TbLog.TabIndex = 3;
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add((Control)this.splitContainer3);
            this.splitContainer1.Panel2.Controls.Add((Control)this.splitContainer2);
            this.splitContainer1.Size = new Size(784, 504);
            this.splitContainer1.SplitterDistance = 236;
            this.splitContainer1.TabIndex = 5;
            this.splitContainer3.Dock = DockStyle.Fill;
            this.splitContainer3.Location = new Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            this.splitContainer3.Panel1.Controls.Add((Control)this.treeView1);
            this.splitContainer3.Panel2.Controls.Add((Control)this.pictureBox1);
            this.splitContainer3.Size = new Size(784, 236);
            this.splitContainer3.SplitterDistance = 387;
            this.splitContainer3.TabIndex = 0;
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)238);
            this.treeView1.Location = new Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Checked = true;
            treeNode1.Name = "Node1";
            treeNode1.Text = "Power test";
            treeNode2.Checked = true;
            treeNode2.Name = "Node0";
            treeNode2.Text = "Find module";
            treeNode3.Checked = true;
            treeNode3.Name = "Node0";
            treeNode3.Text = "Delete files";
            treeNode4.Checked = true;
            treeNode4.Name = "Node0";
            treeNode4.Text = "Upload test files";
            treeNode5.Checked = true;
            treeNode5.Name = "Node2";
            treeNode5.Text = "WatchDog test";
            treeNode6.Checked = true;
            treeNode6.Name = "Node4";
            treeNode6.Text = "Beeper";
            treeNode7.Checked = true;
            treeNode7.Name = "Node0";
            treeNode7.Text = "Communication";
            treeNode8.Checked = true;
            treeNode8.Name = "Node3";
            treeNode8.Text = "Set RTC";
            treeNode9.Checked = true;
            treeNode9.Name = "Node6";
            treeNode9.Text = "Upload final files";
            treeNode10.Checked = true;
            treeNode10.Name = "Node2";
            treeNode10.Text = "Save protocol";
            this.treeView1.Nodes.AddRange(new TreeNode[10]
            {
        treeNode1,
        treeNode2,
        treeNode3,
        treeNode4,
        treeNode5,
        treeNode6,
        treeNode7,
        treeNode8,
        treeNode9,
        treeNode10
            });
            this.treeView1.Size = new Size(387, 236);
            this.treeView1.TabIndex = 0;
            this.pictureBox1.BackgroundImageLayout = ImageLayout.Zoom;
            this.pictureBox1.Dock = DockStyle.Fill;
            this.pictureBox1.Location = new Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(393, 236);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Location = new Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Panel1.Controls.Add((Control)this.TbLog);
            this.splitContainer2.Panel2.Controls.Add((Control)this.TbProtocol);
            this.splitContainer2.Size = new Size(784, 264);
            this.splitContainer2.SplitterDistance = 387;
            this.splitContainer2.TabIndex = 4;
            this.TbProtocol.AcceptsTab = true;
            this.TbProtocol.Dock = DockStyle.Fill;
            this.TbProtocol.Font = new Font("Courier New", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)238);
            this.TbProtocol.Location = new Point(0, 0);
            this.TbProtocol.Multiline = true;
            this.TbProtocol.Name = "TbProtocol";
            this.TbProtocol.Size = new Size(393, 264);
            this.TbProtocol.TabIndex = 0;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 504);
            this.Controls.Add((Control)this.splitContainer1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "FormE1_IPLC301";
            this.Text = "iPLC301";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosed += new FormClosedEventHandler(this.FormUI010_FormClosed);
            this.Load += new EventHandler(this.FormMain_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer1).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer3).EndInit();
            this.splitContainer3.ResumeLayout(false);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((ISupportInitialize)this.splitContainer2).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Parameterless void delegate nested in the form.
        /// </summary>
        private delegate void BarCodeEnd();
    }
}
