/*
 * Drives an interactive production test of a module assembled from three boards, running the whole
 * session from the form's Load handler on the UI thread. Start loops once per unit: it resets the
 * log, protocol and step tree, prepares the SCPI power source and scans three board serials before
 * calling Test. Test runs the steps in tree order, each only while its node is still checked, and
 * any failure goes through a ShowError overload that unchecks every node, so later gated steps are
 * skipped. The shared error flag, moduleip, filelist and macaddress carry results between steps,
 * and the protocol and log are sent to the server under each board serial.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Resources;
using System.Net;
using System.Net.NetworkInformation;
using System.Drawing;



using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using Modbus_Poll_CS;


namespace AutoTester3
{
    public partial class FormE1_MXPLC_B : Form
    {
        /// <summary>
        /// Lookup of named settings: power source address, helper program paths, PC COM port names
        /// and the module address all come through FindValueOf.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        
        private SendEmail email = new SendEmail();
        /// <summary>
        /// Used by Start to show an image for this form in the right-hand panel of the upper split.
        /// </summary>
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Server client: SEND takes a query path and returns the raw response text, which callers
        /// split into lines; SENDPROTOCOLANDLOG stores a text under a board serial together with
        /// the error flag.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();

        private delegate void BarCodeEnd();
        /// <summary>
        /// Failure flag for the current unit, cleared at the start of Test and set by both
        /// ShowError overloads and the FTP helpers. FTPGetFileList and FTPUploadfile overwrite it
        /// instead of OR-ing into it, so the steps that call them save it first and merge it back
        /// afterwards.
        /// </summary>
        private bool error=false;
        /// <summary>
        /// Serials of the three boards of the unit, filled from the QR dialogs in Start; they
        /// select the server records, the protocol uploads and the label contents.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSplcserialnumber;
        private string DPSledserialnumber;
        

        /// <summary>
        /// SCPI-over-LAN power source whose channel 1 feeds the module; MinPowerTest,
        /// RestartModule, testKomunikace and the end of Test switch or measure it.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        
        /// <summary>
        /// Closed in the FormClosed handler.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new modbus();

        ushort[] values = new ushort[1];
        /// <summary>
        /// File names on the module, filled by FTPGetFileList and read by DeleteFiles and
        /// UploadFinalFiles; a failed listing leaves the previous contents in place.
        /// </summary>
        string[] filelist=null;
        /// <summary>
        /// Module address used in every FTP URL; FindmoduleIP sets it from the clipboard and
        /// FinalTest replaces it with the configured address.
        /// </summary>
        string moduleip="";
        /// <summary>
        /// Set by FindmoduleMAC; EvidenceMAC sends it to the server and PrintInfoLabel prints it.
        /// </summary>
        string macaddress="";
        
        /// <summary>
        /// Lines of the most recent EvidenceMAC server response.
        /// </summary>
        string[] datafromserver;
        
        /// <summary>
        /// Last measured power in watts; being a field, it still holds the previous value when a
        /// later measurement fails.
        /// </summary>
        double minpower = 0;


        /// <summary>
        /// Single serial port reused by testcom for each of the four COM checks; testcom closes it
        /// before reconfiguring and again after reading.
        /// </summary>
        private SerialPort test = new SerialPort();
        /// <summary>
        /// Result code of the latest testcom call as seen by testKomunikace.
        /// </summary>
        int com1 = 0;
 
        
        public FormE1_MXPLC_B()
        {
            InitializeComponent();
        }

        //---------------------------FUNKCNI TEST------------------------------
        private void Start()
        {
            // Label printing is offered until the operator declines once in FinalTest; only this
            // line turns it back on, and it runs once per Start.
            FormStart.printOKlabel = true;
            // Counts rejected scan sets across the whole session and is not reset after a good
            // scan, so the fourth rejected set closes the form.
            int failcount = 0;

            // One pass per unit: Test returning true starts the next unit, false leaves the loop.
            while (true)
            {
                createprotokol();

                // Gray marks steps not yet run; Test later turns the nodes transparent and each
                // step colors its own node.
                foreach (TreeNode n in treeView1.Nodes)
                {
                    n.Checked = true;
                    n.BackColor = Color.LightGray;
                }

                treeView1.SelectedNode = null;
                treeView1.Refresh();

                this.Text = FormStart.moduleNAME;

                findpic.FIND("automat", splitContainer3.Panel2, this.Name);
                

                //------------------------------------------------------------------
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")));
                // Short pause after connecting before StartTestRigol connects and queries the
                // instrument.
                System.Threading.Thread.Sleep(500);
                KillProcess kill = new KillProcess("qbp");
                //---------------------NACTENI DPS----------------------------------------
                StartTestRigol();
               
               

                // The QR dialog writes the scanned text to FormStart.qrcode; clearing it first
                // means a cancelled scan leaves null rather than the previous board's serial.
                FormStart.qrcode = null;
                FormQRCode FormRead = new FormQRCode("Načti základní DPS");
                FormRead.ShowDialog();
                this.DPSmainserialnumber = FormStart.qrcode;
                // Padding applies to the protocol text only: a scan of "4521" is logged as
                // "004521" while the field keeps "4521", and null is logged as "000000".
                TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");

                FormStart.qrcode = null;
                FormQRCode FormRead2 = new FormQRCode("Načti procesorovou DPS");
                FormRead2.ShowDialog();
                this.DPSplcserialnumber = FormStart.qrcode;
                TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena procesorová DPS s číslem " + (DPSplcserialnumber ?? "").PadLeft(6, '0') + "\r\n");
                
                FormStart.qrcode = null;
                FormQRCode FormRead3 = new FormQRCode("Načti desku s displejem nebo ledkami.");
                FormRead3.ShowDialog();
                this.DPSledserialnumber = FormStart.qrcode;
                TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena deska s LED s číslem " + (DPSledserialnumber ?? "").PadLeft(6, '0') + "\r\n");
                //-------------------------------------------------------------------------
                
                if (DPSplcserialnumber == "" | DPSplcserialnumber == null |DPSplcserialnumber=="000000"|DPSmainserialnumber==""|DPSmainserialnumber==null|DPSmainserialnumber=="000000"|DPSledserialnumber==""|DPSledserialnumber==null|DPSledserialnumber=="000000")
                {
                    // Any empty, null or "000000" serial rejects the set, and the loop rescans
                    // without running Test while failcount is below 3.
                    if (failcount < 3)
                    {
                        failcount++;
                        continue;
                    }
                    else
                    {
                        // After the limit the form is closed and Start returns without testing.
                        this.Close();
                        return;
                    }
                }
                //------------------------------------------------------------------
                if (!Test())
                {
                    // Cancel or No in Test's final dialog ends the loop; with Cancel the form
                    // stays open showing the last unit's log and protocol.
                    break;
                }
            }
      
        }



        /// <summary>
        /// Runs one unit's checks, uploads its records and asks whether to continue, returning true
        /// for another unit and false otherwise.
        /// </summary>
        private bool Test()
        {
            treeView1.SelectedNode = null;
            // Each unit starts without a failure; error then picks the final dialog text and is
            // passed with every protocol upload.
            error = false;
            string message;
            string title;
            MessageBoxButtons buttons;
            MessageBoxIcon icon;
            DialogResult result;
            
            //-------------------------------------------------------------
            foreach (TreeNode n in treeView1.Nodes)
            {
                // Re-checking every node lets each step run again for this unit, since the steps
                // and both ShowError overloads uncheck nodes.
                n.Checked = true;
                n.BackColor = Color.Transparent;
            }
            //---------------------------------------------------------
            if (DPSmainserialnumber == DPSplcserialnumber | DPSledserialnumber == DPSplcserialnumber | DPSledserialnumber==DPSmainserialnumber)
            {
                // Identical scans skip all board checks and test steps; the unit goes straight to
                // saving with error set.
                ShowError("Byly načteny stejné DPS !");
            }
            else
            {

                // All three boards are checked against the product id from FormStart, and the
                // firmware check runs only for a main board that passed. ShowError(string) acts
                // only on the first failure, so later messages in this block are dropped once
                // error is set.
                if(!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber))
                {
                    ShowError("DPS "+DPSmainserialnumber+ " není vhodná pro tento výrobek!");
                }
                else
                {
                    if (!MaNahranyFW(DPSmainserialnumber))
                    {
                        ShowError("Načtena základní deska, která nemá nahráný FW, sn: " + DPSmainserialnumber);
                    }
                }
                if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber))
                {
                    ShowError("DPS " + DPSplcserialnumber + " není vhodná pro tento výrobek!");
                }
                if (!Vhodnadeska(FormStart.moduleID, DPSledserialnumber))
                {
                    ShowError("DPS " + DPSledserialnumber + " není vhodná pro tento výrobek!");
                }

                // This prompt appears even after a board check failed; the steps below then find
                // their nodes unchecked and are skipped.
                message = "Připojte periferie, síť a zdroj Rigol DP832A na výstup 1!";
                title = "Připojte periferie, síť a napájení!";
                buttons = MessageBoxButtons.OK;
                icon = MessageBoxIcon.Asterisk;
                result = MessageBox.Show(message, title, buttons, icon);



        //---------------------------------POWER TEST--------------------------
        if (treeView1.Nodes[0].Checked == true)
        {
            // Node indices follow the designer's tree: 0 power, 1 find module, 2 delete files, 3
            // test files, 4 watchdog, 5 beeper, 6 communication, 7 RTC, 8 final files; node 9 is
            // never tested here and saving always happens.
            MinPowerTest(treeView1.Nodes[0]);
        }


        //------------------------------------------BECK SEARCH---------------------------
            if (treeView1.Nodes[1].Checked == true)
            {
                // Sets moduleip for the FTP steps that follow; if this step is unchecked they use
                // whatever address is already stored.
                FindmoduleIP(treeView1.Nodes[1]);
                // DoEvents lets the window repaint between steps, because the whole test runs
                // inside Load on the UI thread.
                Application.DoEvents();
            }

        //-------------------------DELETE FILES------------------------
            if (treeView1.Nodes[2].Checked == true)
            {
                // Empties the module's file system before the test files are uploaded; it may
                // power-cycle the module and search for it again.
                DeleteFiles(treeView1.Nodes[2]);
                Application.DoEvents();
            }

        //-------------------------UPLOAD TEST FILES------------------------
            if (treeView1.Nodes[3].Checked == true)
            {
                UploadTestFiles(treeView1.Nodes[3]);
                Application.DoEvents();
            }

        //----------------------PLC RESET WATCHDOG test----------------------------
            if (treeView1.Nodes[4].Checked == true)
            {
                // Passes only if the module at the configured address answers ping again within
                // the retry limit.
                WaitResetModule(treeView1.Nodes[4]);
                Application.DoEvents();
            }

        //--------------------------BEEPER TEST--------------------------
            if (treeView1.Nodes[5].Checked == true)
            {
                // Depends only on the operator's answer.
                TestBeeper(treeView1.Nodes[5]);
                Application.DoEvents();
            }

        //-------------------------------COM TEST-------------------------------
            if (treeView1.Nodes[6].Checked == true)
            {
                // The four COM checks and the LED check are not gated on each other, so all of
                // them run even after an earlier one has failed; they share one node, whose color
                // comes from the last check that set one.
                testKomunikace(1, findsetting.FindValueOf("par_com1"), treeView1.Nodes[6]);
                testKomunikace(2, findsetting.FindValueOf("par_com2"), treeView1.Nodes[6]);
                testKomunikace(3, findsetting.FindValueOf("par_com3"), treeView1.Nodes[6]);
                testKomunikace(4, findsetting.FindValueOf("par_com4"), treeView1.Nodes[6]);
                TestLED(treeView1.Nodes[6]);
                Application.DoEvents();
            }

                //-------------------------BECK MANUAL SET RTC IN BECK PLC------------------------
                if (treeView1.Nodes[7].Checked == true)
                {
                    // Power-cycles the module between the two operator prompts.
                    ManualSetRTC(treeView1.Nodes[7]);
                    Application.DoEvents();
                }   

        //------------------------------MAC FIND-------------------------------
            if (treeView1.Nodes[8].Checked == true)
            {
                // MAC discovery must precede EvidenceMAC and the label offered in FinalTest, which
                // both read macaddress.
                FindmoduleMAC();
                EvidenceMAC();
                FinalTest(treeView1.Nodes[8]);
            }

            }
            //----------------------------------------------------------------
            //------------------------SAVE PROTOCOL--------------------
            
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtocol.Text, error);
                // The same protocol and log are stored under each of the three board serials with
                // the unit's error flag, for every unit whether or not its steps ran.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);


                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtocol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);

                SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "protocol", TbProtocol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "log", TbLog.Text, error);

            // Leaves the module unpowered at the end of each unit.
            RIGOLDP832A.writeLine(":OUTP CH1,OFF"); Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n"); Thread.Sleep(100);

            //---------------------------------------------------------------
            if (error)
            {
                message = "Špatné iPLC !!!\r\n Chcete pokračovat výrobou dalšího iPLC? ";
                title = "Výrobní test";
                buttons = MessageBoxButtons.YesNoCancel;
                icon = MessageBoxIcon.Asterisk;
                result = MessageBox.Show(message, title, buttons, icon);
                        
                // No closes the form and falls through to return false; Yes continues with the
                // next unit; Cancel stops the loop but keeps the form open.
                if (result == DialogResult.No)
                {
                    this.Close();
                }
                if (result == DialogResult.Yes)
                {
                    return true;
                }
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }
            else
            {
                message = "iPLC bylo otestováno!\r\n Chcete pokračovat výrobou dalšího iPLC? ";
                title = "Výrobní test";
                buttons = MessageBoxButtons.YesNoCancel;
                icon = MessageBoxIcon.Asterisk;
                result = MessageBox.Show(message, title, buttons, icon);
                if (result == DialogResult.No)
                {
                    this.Close();
                }
                if (result == DialogResult.Yes)
                {
                    return true;
                }
                if (result == DialogResult.Cancel)
                {
                    return false;
                }

            }
            // Reached only after No, following this.Close(), so Start leaves its loop.
            return false;
        }

        
        
        /// <summary>
        /// Polls the configured module address, not moduleip: one ping with a 1 s timeout, then up
        /// to 30 more with 0.9 s timeouts and a 1 s pause each, so a silent module fails after
        /// roughly a minute. A reply turns the node green; otherwise the node turns red and
        /// ShowError() stops the remaining steps.
        /// </summary>
        private void WaitResetModule(TreeNode node)
        {
            string ipaddress = findsetting.FindValueOf("iPLCIP");

            Ping p = new Ping();
            PingReply r = null;
            int count = 0;

            r = p.Send(ipaddress, 1000);
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC wait for watch dog reset...\r\n");
            while (r.Status != IPStatus.Success & count<30)
            {
                
                count++;
                r = p.Send(ipaddress, 900);

                Thread.Sleep(1000);
            }
            if ((r.Status == IPStatus.Success)&count<30)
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
        /// Runs the configured helper program in the FormStart.SAVEDATA[3] directory, blocks until
        /// it exits and takes the module address from the clipboard text it leaves. An address
        /// outside the expected subnet prefix raises ShowError(string), but the node is still
        /// marked green.
        /// </summary>
        private void FindmoduleIP(TreeNode node)
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");


            string FILE = findsetting.FindValueOf("FindBECKIP");
            string Arguments = "" ;

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = FILE;
            p.StartInfo.Arguments = Arguments;
            p.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            p.EnableRaisingEvents = true;
            p.Start();

            // WaitForExit blocks the UI thread; if the helper leaves nothing new on the clipboard,
            // whatever text was there before is taken as the address.
            p.WaitForExit();
            moduleip = Clipboard.GetText();
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC founded on : " + moduleip + "\r\n");
            if (!moduleip.Contains("192.168.1"))
            {
                ShowError("Je nutné procesorou desku ručně přenastavit (nevhodná IP: " + moduleip + " ) \r\n Pomocí ChipTool nastavte DHCP.");
            }
            node.Checked = false;
            node.BackColor = Color.LightGreen;

        }
        /// <summary>
        /// Same helper pattern as FindmoduleIP with a different program; the clipboard text becomes
        /// macaddress without any check, so its format rests entirely on the helper.
        /// </summary>
        private void FindmoduleMAC()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");

            string FILE = findsetting.FindValueOf("FindBECKMAC");
            string Arguments = "";

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = FILE;
            p.StartInfo.Arguments = Arguments;
            p.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            p.EnableRaisingEvents = true;
            p.Start();

            p.WaitForExit();
            macaddress = Clipboard.GetText();
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC MAC address : " + macaddress + "\r\n");

        }
       
        /// <summary>
        /// Empties the module's storage over FTP. It lists with the first credentials; if that
        /// fails it lists and deletes with the second ones, then power-cycles the module and reruns
        /// FindmoduleIP, which recolors node 1 and may change moduleip. Failures only uncheck this
        /// node and leave error set, without ShowError, so later steps still run.
        /// </summary>
        private void DeleteFiles(TreeNode node)
        {
            // FTPGetFileList overwrites error, so the incoming value is saved here and OR-ed back
            // at the end.
            bool errorbefore = error;
            try
            {
                FTPGetFileList(filelist, "ftp", "ftp");
                if (error)
                {
                    FTPGetFileList(filelist, "<ftp-user>", "<ftp-password>");
                    if (error)
                    {
                        node.Checked = false;
                    }
                    else
                    {
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        // Clears the failure left by the first listing attempt, since the retry
                        // with the second credentials succeeded.
                        error = false;
                        foreach (string s in filelist)
                        {
                            FTPDeleteFile(s, "<ftp-user>", "<ftp-password>");
                        }
                    }
                    // Runs whether or not the retry listing succeeded.
                    RestartModule();
                    FindmoduleIP(treeView1.Nodes[1]);
                }
                else
                {
                    // FTPDeleteFile only ever sets error, so one failed delete fails the step
                    // while the remaining files are still attempted.
                    foreach (string s in filelist)
                    {
                        FTPDeleteFile(s, "ftp", "ftp");
                    }
                    if (error)
                    {
                        node.Checked = false;
                    }
                    else
                    {
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        error = false;
                    }

                }
            }
            catch
            {
            }
            // An exception anywhere above, such as iterating a filelist that was never filled, is
            // swallowed, and only the merged error flag reaches the caller.
            error = errorbefore | error;
        }
        /// <summary>
        /// Uploads every file of a fixed folder with the first credentials. FTPUploadfile resets
        /// error on each call, so chybauploadu collects failures across files; any failure logs
        /// BAD, turns the node red and calls ShowError().
        /// </summary>
        private void UploadTestFiles(TreeNode node)
        {
            bool errorbefore = error;
            string folderwithtestfiles = @"L:\WORK-Elektro\GALSAVEL\programovani\iPLC\power_beck\maxiPLC";
            // Only files directly in the folder are taken; subfolders are not uploaded.
            string[] FilesTest = System.IO.Directory.GetFiles(folderwithtestfiles);

            bool chybauploadu = false;
            foreach (String file in FilesTest)
            {
                this.FTPUploadfile(file, "ftp", "ftp");
                chybauploadu = chybauploadu || error;
            }
            error = error || chybauploadu;
            if (!error)
            {
                Writeprotocol("FILES", "Upload test files from " + folderwithtestfiles, "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("FILES", "Upload test files " + folderwithtestfiles, "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
            }
            error = errorbefore | error;
        }

        /// <summary>
        /// Replaces the module's files with a fixed final set using the second credentials: list,
        /// delete everything, upload each file, then power-cycle. It writes one protocol line for
        /// the whole upload and colors no node; apart from FTPUploadfile's own ShowError() on an
        /// exception, a failure only leaves error set.
        /// </summary>
        private void UploadFinalFiles(TreeNode node)
        {
            string folderwithfinalfiles = @"L:\WORK-Elektro\GALSAVEL\programovani\iPLC\power_beck\_clean_project_maxi_PLC";
            bool errorbefore = error;
            
            // A failed listing leaves filelist as it was, so the deletes below then use the
            // earlier list.
            FTPGetFileList(filelist, "<ftp-user>", "<ftp-password>");
            foreach (string s in filelist)
            {
                FTPDeleteFile(s, "<ftp-user>", "<ftp-password>");
            }


            string[] FilesFinal = System.IO.Directory.GetFiles(folderwithfinalfiles);


            // Starts from the listing and delete result, so a failed listing or delete also
            // reports BAD.
            bool chybauploadu = error;
            foreach (String file in FilesFinal)
            {
                this.FTPUploadfile(file, "<ftp-user>", "<ftp-password>");
                chybauploadu = chybauploadu || error;
            }
            error = errorbefore | error | chybauploadu;

            Writeprotocol("FILES", "Upload final files from " + folderwithfinalfiles, chybauploadu ? "BAD" : "OK");
            
                RestartModule();
            
            
        }

        /// <summary>
        /// Uploads one local file to the module's A: drive under its own name, streaming 2048-byte
        /// chunks; a 5000-byte file goes out as 2048 + 2048 + 904 bytes before Read returns 0.
        /// Success leaves error false; any exception logs the file and calls ShowError(), which
        /// also unchecks every node.
        /// </summary>
        private void FTPUploadfile(string filetoupload, string user, string password)
        {
            // Reset on every call, which is why callers collect failures in their own variables.
            error = false;
            try
            {
                FileInfo f = new FileInfo(filetoupload);

                // obsluha FTP 
                //adrese FTP serveru napevno "ftp://"+moduleip+"/A:/"+f.Name
      
                FtpWebRequest ftpUploadf = ((FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "/A:/" + f.Name)));


                //uzivatelske jmeno a heslo k FTP - napevno
                ftpUploadf.Credentials = new NetworkCredential(user, password);
                ftpUploadf.KeepAlive = false;
                // Limits the wait for the server during this request to 5 s.
                ftpUploadf.Timeout = 5000;

                //ftp prikaz nahrani file
                ftpUploadf.Method = WebRequestMethods.Ftp.UploadFile;
                ftpUploadf.UseBinary = true;

                // The exact file size is announced before the request stream is opened.
                ftpUploadf.ContentLength = f.Length;

                int maxBufferLength = 2048;	//max delka bufferu
                byte[] inBuffer = new byte[maxBufferLength];
                System.Threading.Thread.Sleep(200);

                int readBytes;

                //otevreni prenasoveho filu pro cteni
                FileStream fs = f.OpenRead();
                System.Threading.Thread.Sleep(200);
                //zapis do cile
                Stream strm = ftpUploadf.GetRequestStream();

                // nacteni 2Kb do bufferu
                readBytes = fs.Read(inBuffer, 0, maxBufferLength);

                // zapis do cile ftp (provadi se sablovani po 2Kb dokud neni cely filr nahran 
                while (readBytes != 0)
                {
                    strm.Write(inBuffer, 0, readBytes);
                    readBytes = fs.Read(inBuffer, 0, maxBufferLength);
                }
                
                // Closing the request stream completes the transfer; the FTP response itself is
                // not read.
                strm.Close();
                fs.Close();
                 TbLog.AppendText(DateTime.Now.ToString() + " Uploading file OK : " + filetoupload.ToString() + "\r\n");
         
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " Uploading file ERROR : " + filetoupload.ToString() + "\r\n");
                ShowError();
            }
        }
        /// <summary>
        /// Lists the module's A: drive in passive mode with a 1 s timeout and stores the non-empty
        /// CRLF-separated names in the filelist field, logging each. It sets error to false on
        /// success and true on any failure, replacing the previous value; on failure filelist keeps
        /// what it held before.
        /// </summary>
        private void FTPGetFileList(string[] FTPFileList, string user, string password)
        {
            FtpWebRequest ftpGetFileLists;

            try
            {
                // obsluha FTP 
                // FTP serveru napevno "ftp://" + moduleip + "//A:"
                ftpGetFileLists = ((FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "//A:")));

                //uzivatelske jmeno a heslo k FTP napevno-----------------
                ftpGetFileLists.Credentials = new NetworkCredential(user, password);

                //ftp prikaz ctiseznamu files
                ftpGetFileLists.Timeout = 1000;
                ftpGetFileLists.KeepAlive = true;
                ftpGetFileLists.Method = WebRequestMethods.Ftp.ListDirectory;

                ftpGetFileLists.UseBinary = true;
                ftpGetFileLists.UsePassive = true;

                // presmerovani prenosoveho streamu do souboru
                using (FtpWebResponse response = (FtpWebResponse)ftpGetFileLists.GetResponse())
                {
                    using (StreamReader input = new StreamReader(response.GetResponseStream()))
                    {
                        //ulozeni obsahu prenosoveho streamu 
                        filelist = input.ReadToEnd().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string s in filelist)
                        {
                           
                            TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : " + s + "\r\n");
                        }
                    }
                }
                error = false;
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : READING ERROR \r\n");
                error = true;
            }
            ftpGetFileLists = null;
        }

        /// <summary>
        /// Deletes one file named as the listing returned it, appended straight after the drive in
        /// the URL. Success only logs; failure logs and sets error, which is never cleared here, so
        /// a caller can tell whether any delete in a batch failed.
        /// </summary>
        private void FTPDeleteFile(string filename, string user, string password)
        {
            try
            {
                FtpWebRequest ftpDeleteFiles = ((FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "//A:" + filename)));


                ftpDeleteFiles.Credentials = new NetworkCredential(user, password);
                ftpDeleteFiles.Method = WebRequestMethods.Ftp.DeleteFile;

                FtpWebResponse getResponsedf = (FtpWebResponse)ftpDeleteFiles.GetResponse();
                getResponsedf.Close();
                ftpDeleteFiles = null;
               
                TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + "|OK|\r\n");
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + "|ERROR|\r\n");
                error = true;
            }
        }


        //-----OSTATNI--FUNKCE----------------------------
        private void FormMain_Load(object sender, EventArgs e)
        {
            // The whole test session runs here, so Load does not return until Start does.
            Start();
        }
        private void FormUI010_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the MODBUS connection when the window closes.
            MODBUS.Close();
        }
        /// <summary>
        /// Powers channel 1 at 24 V with a 2 A current limit, waits 10 s for the module to settle,
        /// then measures channel power and passes only when it lies between the two limits.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
                RIGOLDP832A.writeLine(":INST CH1"); Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 2.0"); Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");  Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");  Thread.Sleep(100);
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH1,24V,2.0A,ON\r\n");
                Thread.Sleep(10000);
                RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
                try
                {
                    minpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));  //read
                    // Both limits are exclusive: exactly 5.0 W or 7.5 W fails.
                    if (minpower > 5.0 & minpower<7.5)
                    {
                        Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (5.0W - 7.5W) ", "OK");
                        TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W \t\t|OK|\r\n");
                        node.BackColor = Color.LightGreen;
                        node.Checked = false;
                    }
                    else
                    {
                        Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (5.0W - 7.5W) ", "BAD");
                        TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W \t\t|BAD|\r\n");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        
                        ShowError();
                    }
                }
                catch
                {
                    // A failed read or parse reports the previous minpower value and leaves the
                    // node uncolored, while ShowError() still stops the remaining steps.
                    Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (5.0W - 7.5W) ", "BAD");
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W \t\t|BAD|\r\n");
                    ShowError();
                }

            
        }
        /// <summary>
        /// Checks one module port against one PC serial port: switches channel 1 on, waits 8 s and
        /// passes only when testcom reports the requested port number. For PLCport 3 only a result
        /// of 3 passes; 5 (nothing recognized) or another number fails and calls ShowError().
        /// </summary>
        private bool testKomunikace(int PLCport, string PCcom, TreeNode node)
        {
            RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n");
            Thread.Sleep(8000);
            com1 = 0;
            com1 = testcom(PLCport, PCcom);

            string txt = "Chyba komunikace:\r\n\n";
            switch (com1)
            {
                case 0: txt += "COM - netestován\r\n"; break;
                case 1: txt += "COM - OK\r\n"; break;
                case 2: txt += "kabel COM je špatně zapojen\r\n"; break;
                case 3: txt += "kabel COM je špatně zapojen\r\n"; break;
                case 4: txt += "kabel COM je špatně zapojen\r\n"; break;
                case 5: txt += "COM - nemá připojen kabel označený názvem COM nebo NEKOMUNIKUJE\r\n"; break;
            }
            txt += " Otestovat Znovu ? ";

            if (com1 != PLCport)
            {
                Writeprotocol("COM", PLCport.ToString() + " communication test ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " ERROR\r\n");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
                return false;
            }
            else
            {
                Writeprotocol("COM", PLCport.ToString() + " communication test ", "OK");
                TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " OK\r\n");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }




        }
        /// <summary>
        /// Listens on the given PC port for a frame from the module, works out which module port
        /// sent it, answers with that port's fixed reply and returns 1 to 4, or 5 when nothing
        /// recognizable arrives; it never returns 0.
        /// </summary>
        private int testcom(int port, string com)
        {
            // The shared port has to be closed before its name and settings can be changed.
            while (test.IsOpen)
            {
                test.Close();
                Thread.Sleep(200);
            }
            try
            {
                test.PortName = com;
                test.BaudRate = 9600;
                test.DataBits = 8;
                test.Parity = Parity.None;
                test.StopBits = StopBits.One;
                test.WriteBufferSize = 30000;
                // Each ReadByte may wait up to 12 s; a timeout ends the read loop with result 5.
                test.ReadTimeout = 12000;
                test.Open();
                Writelog("Port " + com + " otevřen.");
            }
            catch (Exception e)
            {
                // An open failure is reported but not returned; the reads below then throw and the
                // result becomes 5.
                ShowError("Nebylo možné port " + com + " otevřít" + e.ToString());
            }
            int COmport = 5;

            int intData;
            String fromReadThroughput;
            string allread = "";
            bool moduleiscomunicating = false;
            do
            {
                try
                {
                    intData = test.ReadByte();
                    // Each byte is appended as two uppercase hex digits, so allread is twice as
                    // long as the number of bytes received.
                    fromReadThroughput = String.Format("{0:X2}", intData);
                    allread += fromReadThroughput;
                }
                catch
                {
                    COmport = 5;
                    break;
                }
                // Reading continues until allread contains one of the four markers and holds at
                // least 16 hex digits, i.e. 8 bytes; a marker seen within the first 8 bytes is
                // acted on only once the eighth byte has arrived.
                if ((allread.IndexOf("0103000A", 0) <= -1) || allread.Length < 16)
                    if ((allread.IndexOf("0103000B", 0) <= -1) || allread.Length < 16)
                        if ((allread.IndexOf("0103000C", 0) <= -1) || allread.Length < 16)
                            if ((allread.IndexOf("0103000D", 0) <= -1) || allread.Length < 16)
                                moduleiscomunicating = true;
                            else moduleiscomunicating = false; else moduleiscomunicating = false; else moduleiscomunicating = false; else moduleiscomunicating = false;
            }
            while (moduleiscomunicating == true);
            // Nalezen komunikovatelny port
            if ((allread.IndexOf("0103000A", 0) > -1))
            {
                // Each marker maps to a port number and a reply frame, the same frames
                // testkontrola1 to testkontrola4 send for those numbers; if several markers
                // appear, the last matching check decides the result.
                byte[] command = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                test.Write(command, 0, command.Length);
                COmport = 1;
            }
            if ((allread.IndexOf("0103000B", 0) > -1))
            {
                byte[] command = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                test.Write(command, 0, command.Length);
                COmport = 2;
            }
            if ((allread.IndexOf("0103000C", 0) > -1))
            {
                byte[] command = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                test.Write(command, 0, command.Length);
                COmport = 3;
            }
            if ((allread.IndexOf("0103000D", 0) > -1))
            {
                byte[] command = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 };
                test.Write(command, 0, command.Length);
                COmport = 4;
            }

            try
            {
                test.Close();
            }
            catch (Exception e)
            {
                ShowError("Nebylo možné port " + com + " zavřít" + e.ToString());
            }
            return COmport;
        }


        /// <summary>
        /// Power-cycles the module: channel 1 off for about 5 s, then on with an 8 s wait so the
        /// module is running again before the next step addresses it, about 13 s in all.
        /// </summary>
        private void RestartModule()
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            Thread.Sleep(5000);
            
            RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n"); 
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON\r\n");
            Thread.Sleep(8000);
        }
        /// <summary>
        /// No fails the step, turns the node red and calls ShowError().
        /// </summary>
        private void TestBeeper(TreeNode node)
        {
            string message = "Byl slyšet pípák?";
            string title = "Test Beeper";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;
            DialogResult result = MessageBox.Show(message, title, buttons, icon);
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
        /// Asks the operator to set date and time, power-cycles the module, then asks whether date
        /// and time are right; only the second answer counts, since the first dialog's result is
        /// overwritten.
        /// </summary>
        private void ManualSetRTC(TreeNode node)
        {
            string message = "Nastavte:\r\n- Datum a čas.";
            string title = "Výrobní test";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;
            DialogResult result = MessageBox.Show(message, title, buttons, icon);
            RestartModule();
            message = "Zkontrolujte nastavení data a času.\r\n Je datum a čas v pořádku?";
            title = "Kontrola";
            buttons = MessageBoxButtons.YesNo;
            icon = MessageBoxIcon.Asterisk;
            result = MessageBox.Show(message, title, buttons, icon);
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
        /// Silent failure path: sets error and unchecks every node, so each later step in Test that
        /// checks its node is skipped. Unlike ShowError(string) it shows no dialog, writes no
        /// protocol line and acts even when error is already set.
        /// </summary>
        private void ShowError()
        {
            foreach (TreeNode n in treeView1.Nodes)
            {
                n.Checked = false;
            }
            error = true;
        }


        /// <summary>
        /// Opens the four configured PC ports and gives each a handler that answers any incoming
        /// data with that port's reply frame, keeping traffic flowing on all four links while the
        /// operator's question is open. Yes only unchecks the node, leaving the color set by the
        /// COM checks; No turns it red and calls ShowError(). Closing the ports at the end stops
        /// the replies.
        /// </summary>
        private void TestLED(TreeNode node)
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC LED Test ...\r\n");
            SerialPort port_1 = new SerialPort();
            if (!port_1.IsOpen)
            {
                // Port names come from the same settings as the COM checks, so the handlers answer
                // on the links testcom has just used.
                port_1.PortName = findsetting.FindValueOf("par_com1");
                port_1.BaudRate = 9600;
                port_1.DataBits = 8;
                port_1.Parity = Parity.None;
                port_1.StopBits = StopBits.One;
                port_1.WriteBufferSize = 30000;
                port_1.Close();
                port_1.Open();
                port_1.DiscardOutBuffer();
                port_1.DiscardInBuffer();
                port_1.ReadTimeout = 50;
            }
            else
            {
                port_1.Close();
                port_1.Open();
            }
            port_1.DataReceived += testkontrola1;
            SerialPort port_2 = new SerialPort();
            if (!port_2.IsOpen)
            {
                port_2.PortName = findsetting.FindValueOf("par_com2");
                port_2.BaudRate = 9600;
                port_2.DataBits = 8;
                port_2.Parity = Parity.None;
                port_2.StopBits = StopBits.One;
                port_2.WriteBufferSize = 30000;
                port_2.Close();
                port_2.Open();
                port_2.DiscardOutBuffer();
                port_2.DiscardInBuffer();
                port_2.ReadTimeout = 50;
            }
            else
            {
                port_2.Close();
                port_2.Open();
            }
            port_2.DataReceived += testkontrola2;

            SerialPort port_3 = new SerialPort();
            if (!port_3.IsOpen)
            {
                port_3.PortName = findsetting.FindValueOf("par_com3");
                port_3.BaudRate = 9600;
                port_3.DataBits = 8;
                port_3.Parity = Parity.None;
                port_3.StopBits = StopBits.One;
                port_3.WriteBufferSize = 30000;
                port_3.Close();
                port_3.Open();
                port_3.DiscardOutBuffer();
                port_3.DiscardInBuffer();
                port_3.ReadTimeout = 50;
            }
            else
            {
                port_3.Close();
                port_3.Open();
            }
            port_3.DataReceived += testkontrola3;

            SerialPort port_4 = new SerialPort();
            if (!port_4.IsOpen)
            {
                port_4.PortName = findsetting.FindValueOf("par_com4");
                port_4.BaudRate = 9600;
                port_4.DataBits = 8;
                port_4.Parity = Parity.None;
                port_4.StopBits = StopBits.One;
                port_4.WriteBufferSize = 30000;
                port_4.Close();
                port_4.Open();
                port_4.DiscardOutBuffer();
                port_4.DiscardInBuffer();
                port_4.ReadTimeout = 50;
            }
            else
            {
                port_4.Close();
                port_4.Open();
            }
            port_4.DataReceived += testkontrola4;


            string message = "Blikají všechny komunikační diody?";
            string title = "Test LED";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;
            DialogResult result = MessageBox.Show(message, title, buttons, icon);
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
            port_1.Close();
            port_2.Close();
            port_3.Close();
            port_4.Close();


        }
        /// <summary>
        /// DataReceived handler for the first port, raised on a worker thread rather than the UI
        /// thread: it waits 40 ms so the rest of the incoming frame can arrive, discards everything
        /// received and writes the port's fixed reply. Exceptions, for example from a port closed
        /// by TestLED while the handler runs, are swallowed.
        /// </summary>
        private void testkontrola1(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort currentSerialPort = (SerialPort)sender;
                Thread.Sleep(40);
                currentSerialPort.ReadExisting();
                byte[] command = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                currentSerialPort.Write(command, 0, command.Length);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same as testkontrola1, with the reply frame testcom uses for port 2.
        /// </summary>
        private void testkontrola2(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort currentSerialPort = (SerialPort)sender;
                Thread.Sleep(40);
                currentSerialPort.ReadExisting();
                byte[] command = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                currentSerialPort.Write(command, 0, command.Length);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same as testkontrola1, with the reply frame testcom uses for port 3.
        /// </summary>
        private void testkontrola3(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort currentSerialPort = (SerialPort)sender;
                Thread.Sleep(40);
                currentSerialPort.ReadExisting();
                byte[] command = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                currentSerialPort.Write(command, 0, command.Length);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same as testkontrola1, with the reply frame testcom uses for port 4.
        /// </summary>
        private void testkontrola4(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort currentSerialPort = (SerialPort)sender;
                Thread.Sleep(40);
                currentSerialPort.ReadExisting();
                byte[] command = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 };
                currentSerialPort.Write(command, 0, command.Length);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Replaces the module's files with the final set and asks the operator to confirm the
        /// display; No fails the step through ShowError(). The label prompt that follows appears
        /// regardless of that answer whenever printing is still enabled.
        /// </summary>
        private void FinalTest(TreeNode node)
        {
            // Overrides the address found earlier, so the final upload goes to the configured
            // address even if FindmoduleIP found another one.
            moduleip = findsetting.FindValueOf("iPLCIP");
            UploadFinalFiles(treeView1.Nodes[8]);




            string message = "Zkontrolujte na displeji: MENU DEFINITION MISSING";
            string title = "Final test";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;
            DialogResult result = MessageBox.Show(message, title, buttons, icon);
            if (result == DialogResult.Yes)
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


            // Declining once turns this prompt off for every later unit of the current Start
            // session.
            if (FormStart.printOKlabel)
            {

                message = "Chcete vytisknout označovací štítek?";
                title = "Označovací štítek";
                buttons = MessageBoxButtons.YesNo;
                icon = MessageBoxIcon.Asterisk;
                result = MessageBox.Show(message, title, buttons, icon);

                        if (result == DialogResult.Yes)
                        {
                            PrintInfoLabel();
                        }

                        else
                        {
                            FormStart.printOKlabel = false;
                        }


            }

        }

        /// <summary>
        /// Queries the server for the product's component list, its firmware list and the scanned
        /// board's record, and returns true when the first field of any component line equals the
        /// second field of the board's first data line; a component line "X12;..." matches a board
        /// line "004521;X12;...". Otherwise it names the component whose second field equals the
        /// seventh field of the first firmware line and returns false. Any exception, such as too
        /// few lines or fields, also gives false.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku, string DPSserial)
        {
            try
            {
                
                string[] komponenty = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                komponenty[0] = "";
                string[] firmwary = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                firmwary[0] = "";
                string[] pouzitadeska = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSserial, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                pouzitadeska[0] = "";


                foreach (string s in komponenty)
                {
                    if (s != "")
                    {
                        if (s.Split(new char[] { ';' })[0] == pouzitadeska[1].Split(new char[] { ';' })[1])
                        {
                            return true;
                        }
                    }
                }




                foreach (string s in komponenty)
                {
                    if (s != "")
                    {
                        if (s.Split(new char[] { ';' })[1] == firmwary[1].Split(new char[] { ';' })[6])
                        {
                            MessageBox.Show("Musí být použita deska: " + firmwary[1].Split(new char[] { ';' })[6]);

                        }

                    }
                }
                return false;
            }

            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the clicked picture's file with the shell's default program; senders that are not
        /// PictureBox controls are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox picturebox = sender as PictureBox;
            if (picturebox != null)
            {
                System.Diagnostics.Process.Start(picturebox.ImageLocation);
            }
        }

        /// <summary>
        /// Starts a fresh log and protocol for the next unit, with FormStart.kazetaNAME and the
        /// tester's name in the protocol header.
        /// </summary>
        private void createprotokol()
        {
            TbLog.Clear();
            TbLog.Refresh();
            TbProtocol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
            TbProtocol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");

        }

        /// <summary>
        /// Appends a timestamped line and pumps messages so the text shows while long steps keep
        /// the UI thread busy.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters so the status column lines up in the
        /// fixed-width protocol box; "BEEPER: Beeper test " is 20 characters, gets 50 spaces, then
        /// "|OK|". Longer text is kept whole and pushes the status right, since a negative count
        /// adds no spaces.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string m = fce + ": " + message;
            int pocetmezer = (70 - m.Length);
            string texmezerou = m;
            for (int i = 0; i < pocetmezer; i++)
            {
                texmezerou = texmezerou + " ";
            }
            TbProtocol.AppendText(DateTime.Now.ToString() + " " + texmezerou + "|" + Status + "|\r\n");
            Application.DoEvents();
        }



        /// <summary>
        /// Connects to the power source on port 5555 and sends the standard SCPI *IDN? query; when
        /// the reply contains the expected model identification it selects channel 1 and presets 1
        /// A and 24 V without switching the output on. Any other reply only logs and shows a
        /// message, and the test carries on.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);

            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");

            if(RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                
                Writelog("Power source RigolDP832 connected.");
                RIGOLDP832A.writeLine(":INST CH1"); Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1"); Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24"); Thread.Sleep(100);
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }


        /// <summary>
        /// Reports the first failure of a unit: shows FormWhatDoNext offering an error label,
        /// prints one when FormStart.returnvalue is 1, appends the message to the protocol,
        /// unchecks every node and sets error. Once error is set later calls do nothing, so only
        /// the first message reaches the operator and the protocol.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {

                FormWhatDoNext dialog = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                dialog.ShowDialog();

                switch(FormStart.returnvalue)
                {
                        
                    // The message is padded to 130 characters and cut into a 60-character and a
                    // 70-character label field; a 40-character message fills the first field with
                    // 20 trailing spaces and leaves the second all spaces. Text beyond 130
                    // characters is not printed.
                    case 1: chyba = chyba.PadRight(130, ' ');
                            string topText = "ERROR: ";
                            string bottomLeftText = chyba.Substring(0, 60);
                            string bottomCenterText = chyba.Substring(60, 70);
                            string userName = FormStart.uzivatelJmeno;
                            string timestamp = DateTime.Now.ToString(); 
                            string id = DPSmainserialnumber;
                            string bottomRightText = DPSmainserialnumber;
                            string serie = "ERROR";
                            string numberOfLabels = "1";
                            string printername = FormStart.printerNAME;


                            PrintLabelviamng printing = new PrintLabelviamng();
                            printing.Print(topText, bottomLeftText, bottomCenterText, userName, timestamp, id, bottomRightText, serie, numberOfLabels, printername);
                            break;

                    case 3:
                            break;
                }



                // After a printed label chyba carries the padding, so the protocol line then ends
                // in spaces.
                TbProtocol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba+ "\r\n");

                foreach (TreeNode n in treeView1.Nodes)
                {
                    n.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Updates the server's MAC records: clears all MACs of the main and processor boards, then
        /// pairs the processor board's serial with macaddress. Success is judged only by the first
        /// line of the pairing response containing "OK"; otherwise the failure is logged, written
        /// to the protocol and raised through ShowError(string).
        /// </summary>
        private void EvidenceMAC()
        {

            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u MainDPS " + DPSmainserialnumber);

            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u PLCDPS " + DPSplcserialnumber);

            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_dps_mac&vyrobni_cislo_dps=" + DPSplcserialnumber + "&mac_adresa=" + macaddress, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            

            if ((datafromserver[0].Contains("OK"))&(datafromserver[0]!=null))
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

        /// <summary>
        /// Prints the pass label with product id, main and processor board serials and the MAC; the
        /// label id is the last six characters of macaddress, so a MAC shorter than six characters
        /// makes Substring throw.
        /// </summary>
        private void PrintInfoLabel()
        {
            string topText = "PN:" + FormStart.moduleID;
                string bottomLeftText = "Otestováno";
                string bottomCenterText = "MainDPS:" + DPSmainserialnumber + " + PlcDPS:" + DPSplcserialnumber;
                string userName = FormStart.uzivatelJmeno;
                string timestamp = DateTime.Now.ToString();
                string id = macaddress.Substring(macaddress.Length - 6, 6);
            string bottomRightText = "MAC "+ macaddress;
            string serie = "TESTED";
            string numberOfLabels = "1";
            string printername = FormStart.printerNAME;


            PrintLabelviamng printing = new PrintLabelviamng();
            printing.Print(topText, bottomLeftText, bottomCenterText, userName, timestamp, id, bottomRightText, serie, numberOfLabels, printername);
            

            
        }

        /// <summary>
        /// Reports whether the server's record for the board shows loaded firmware: the serial is
        /// left-padded to five digits ("123" becomes "00123", six-digit serials stay as they are),
        /// the first response line is blanked, and any line whose sixth ';' field parses as an
        /// integer above zero gives true. Lines too short or not numeric are skipped by the inner
        /// catch, and a failed request gives false.
        /// </summary>
        private bool MaNahranyFW(string SerialNumber)
        {
            try
            {
                string serialnumber = SerialNumber.PadLeft(5, '0');
                string[] datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber.PadLeft(5, '0'), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver[0] = "";
                string[] souborybeztruhly = SERVER.SEND("galsavel_vyroba/dps_info.php?type=ma_deska_polotovar&dps_vc=" + SerialNumber.PadLeft(5, '0'), "").Split(new[] { ";" }, StringSplitOptions.None);




                foreach (string s in datafromserver)
                {

                    string[] radek = s.Split(new char[] { ';' });

                    try
                    {
                        if (int.Parse(radek[5]) > 0)
                        {
                            Writelog("DPS: " + SerialNumber + " je vhodná pro tento výrobek. Deska ma nahrany FW.");
                            return true;
                        }

                    }
                    catch
                    {
                    }




                }
                Writelog("DPS: " + SerialNumber + " nema nahrany zadny fw.");
                return false;
            }
            catch
            {
                return false;
            }

        }
    }
}
