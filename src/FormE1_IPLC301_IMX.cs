/*
 * Runs the production test of one module built from three boards, run by an operator at a bench.
 * Start loops once per unit: it scans three board serials, then calls Test, which runs each step
 * in the tree view only while that step's node is still checked. The log and protocol text boxes
 * record the results. A failure branch that calls ShowError sets the shared error flag and
 * unchecks every node, so the later steps of that unit are skipped. The steps pass state through
 * fields: zjistiMac fills mac, SetmoduleIP fills moduleip, and the FTP, telnet and serial helpers
 * use these to reach the module, while RIGOLDP832A powers it and power-cycles it.
 */
using Microsoft.Win32;
using MinimalisticTelnet;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormE1_IPLC301_IMX : Form
    {
        private TextBox TbLog;
        /// <summary>
        /// Looks up configuration values by key; the code reads the supply address and port, the
        /// four PC COM port names and the module IP through it.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Server client used for product parameters, board info, MAC allocation and the final
        /// protocol and log upload; replies come back as text that callers split into lines.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// SCPI connection to the bench power supply; every power step writes commands for channel
        /// CH1 through it.
        /// </summary>
        private scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        /// <summary>
        /// One serial port shared by every testcom call; testcom closes it before setting the next
        /// port name, so only one port test can run at a time.
        /// </summary>
        private SerialPort test = new SerialPort();
        private TextBox TbProtocol;
        private SplitContainer splitContainer3;
        private TreeView treeView1;
        /// <summary>
        /// Created anew by each OpenTelnet call and used afterwards by Writetelnet and Readtelnet.
        /// </summary>
        TelnetConnection telnet;
        /// <summary>
        /// Failure flag for the current unit: Test clears it, ShowError sets it, and the FTP
        /// helpers overwrite it. Steps therefore save it first and OR it back at the end, so one
        /// step cannot erase an earlier failure.
        /// </summary>
        bool error = false;
        /// <summary>
        /// The three scanned serials stay raw: padding to six digits is applied only to the
        /// protocol text, not stored here.
        /// </summary>
        string DPSmainserialnumber = "";
        string DPSplcserialnumber = "";
        string DPSledserialnumber = "";
        /// <summary>
        /// Empty until SetmoduleIP succeeds or FinalTest assigns it; all FTP and telnet addresses
        /// are built from it.
        /// </summary>
        string moduleip = "";
        double minpower = 0;
        /// <summary>
        /// Set by zjistiMac; passed to CHIPTOOL.SetIP and printed on the info label.
        /// </summary>
        string mac = "";
        /// <summary>
        /// Last server reply split into lines; UploadTestFiles, UploadFinalFiles and zjistiMac all
        /// overwrite it.
        /// </summary>
        string[] datafromserver;
        /// <summary>
        /// Result code of the last testcom call: 1 to 4 name the pattern that was matched, 5 means
        /// nothing matched or the read timed out.
        /// </summary>
        int com1 = 0;
        string[] rozdelenaradka = null;
        /// <summary>
        /// Filled by FTPGetFileList from the directory listing (not from that method's parameter)
        /// and read by DeleteFiles to build delete paths.
        /// </summary>
        string[] filelist = null;
        private Button BtInfo;

        public FormE1_IPLC301_IMX()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Outer session loop, run from the form's Load handler, so the whole session blocks inside
        /// Load and the UI updates only through the DoEvents calls made by the steps. Each pass
        /// resets the form, connects the supply, takes three scans and then hands over to Test.
        /// </summary>
        private void Start()
        {
            // Set once before the loop, so when the operator declines label printing in FinalTest,
            // the question stays off for every later unit in this session.
            FormStart.printOKlabel = true;
            // Counts rejected scan rounds across the whole loop. Rounds with pokus 0, 1 and 2
            // retry, and the fourth bad round closes the form, so at most four bad rounds are
            // allowed.
            int pokus = 0;

            while (true)
            {
                // Each unit starts with a cleared log and a new protocol header.
                createprotokol();
                KillProcess ps;


                // Grey checked nodes mark steps that are about to run; Test later switches them to
                // transparent.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer3.Panel2, this.Name);

                //powersource Rigol832
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")));
                // Short pause after connecting before StartTestRigol reconnects and queries the
                // supply.
                System.Threading.Thread.Sleep(500);
                ps = new KillProcess("qbp");
                // Reconnects on the fixed port 5555 and checks the supply's identity reply before
                // any power command is sent.
                StartTestRigol();

                //NACTENI MAIN DPS
                FormStart.qrcode = null;
                // qrcode is cleared just above each dialog, so a dialog closed without a scan
                // leaves null rather than the previous board's code.
                FormQRCode formqrcode = new FormQRCode("Načti základní DPS");
                formqrcode.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // The null check and padding apply only to the printed text. For example, a scan
                // "123" is logged as "000123" while DPSmainserialnumber keeps "123".
                TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");

                //NACTENI PLC DPS
                FormStart.qrcode = null;
                formqrcode = new FormQRCode("Načti procesorovou DPS");
                formqrcode.ShowDialog();
                DPSplcserialnumber = FormStart.qrcode;
                TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena procesorová DPS s číslem " + (DPSplcserialnumber ?? "").PadLeft(6, '0') + "\r\n");

                //NACTENI DPS DISPLAY nebo ledky
                FormStart.qrcode = null;
                formqrcode = new FormQRCode("Načti desku s displejem nebo ledkami.");
                formqrcode.ShowDialog();
                DPSledserialnumber = FormStart.qrcode;

                TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena deska s LED s číslem " + (DPSledserialnumber ?? "").PadLeft(6, '0') + "\r\n");






                // A round is rejected if any of the three serials is empty, null or exactly
                // "000000". The check compares raw values, so "0" passes here even though it
                // prints as "000000".
                if ((DPSplcserialnumber == "" || DPSplcserialnumber == null || DPSplcserialnumber == "000000") || (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000") || (DPSledserialnumber == "" || DPSledserialnumber == null || DPSledserialnumber == "000000"))
                {
                    if (pokus < 3)
                    {
                        pokus++;
                        continue;
                    }
                    else
                    {
                        this.Close();
                        return;
                    }
                }

                // Test returns true only when the operator chooses Yes; Cancel and No make it
                // return false, which ends the loop.
                if (!Test())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Runs the steps of one unit in a fixed order and returns whether to test another unit.
        /// The steps run only when the three serials differ. Because ShowError unchecks every node,
        /// the first reported failure skips all the later steps.
        /// </summary>
        private bool Test()
        {

            treeView1.SelectedNode = null;
            // Cleared per unit; it must start false so the first ShowError(string) of this unit
            // shows its dialog.
            error = false;

            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.Transparent;
            }

            // Duplicate scans are checked pairwise. If any two match, no test step runs and the
            // method goes straight to power-off and the final dialog.
            if (DPSmainserialnumber == DPSplcserialnumber || DPSledserialnumber == DPSplcserialnumber || DPSledserialnumber == DPSmainserialnumber)
            {
                ShowError("Byly načteny stejné DPS !");
            }
            else
            {
                // Each board is checked against the product. A failure goes through
                // ShowError(string), which prompts only when error is still false, so with several
                // unsuitable boards only the first one gets a dialog.
                if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber))
                {
                    ShowError("DPS " + DPSmainserialnumber + " není vhodná pro tento výrobek!");
                }

                if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber))
                {
                    ShowError("DPS " + DPSplcserialnumber + " není vhodná pro tento výrobek!");
                }
                if (!Vhodnadeska(FormStart.moduleID, DPSledserialnumber))
                {
                    ShowError("DPS " + DPSledserialnumber + " není vhodná pro tento výrobek!");
                }


                string zprava = "Připojte periferie, síť a napájení";
                string hlaska = "Připojte periferie, síť a napájení!";
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                MessageBoxIcon ikona = MessageBoxIcon.Asterisk;
                // OK is the only button, so the result isn't read; the dialog only pauses until
                // the operator has connected the unit.
                DialogResult dialogResult = MessageBox.Show(zprava, hlaska, buttons, ikona);

                //Mereni Power
                if (treeView1.Nodes[0].Checked == true)
                {
                    // Switches CH1 on, so the later steps find the module powered.
                    this.MinPowerTest(treeView1.Nodes[0]);
                    Application.DoEvents();
                }


                //ziskani a nastaveni MAC a IP
                if (treeView1.Nodes[1].Checked == true)
                {
                    // The MAC and IP are set here, inside the Delete files step, before any FTP
                    // call. The later FTP and telnet steps rely on mac and moduleip set at this
                    // point.
                    mac = zjistiMac(DPSplcserialnumber);

                    SetmoduleIP();

                    // May power-cycle the module and re-apply the IP itself when the first FTP
                    // login fails.
                    DeleteFiles(treeView1.Nodes[1]);
                    Application.DoEvents();

                }



                //Upload FTP FILES
                if (treeView1.Nodes[2].Checked == true)
                {
                    UploadTestFiles(treeView1.Nodes[2]);
                    Application.DoEvents();
                }


                //test Beeper
                if (treeView1.Nodes[3].Checked == true)
                {
                    // Power-cycles first so the operator hears the beeper during the module's
                    // start-up; RestartModule takes about 25 seconds.
                    RestartModule();
                    this.TestBeeper(treeView1.Nodes[3]);
                    Application.DoEvents();
                }





                if (treeView1.Nodes[4].Checked == true)
                {
                    // Each call switches CH1 on and waits 8 seconds, then waits up to 12 seconds
                    // for traffic on the given PC port. The four calls share node 4, so any
                    // failing port turns it red.
                    testKomunikace(1, findsetting.FindValueOf("par_com1"), treeView1.Nodes[4]);
                    testKomunikace(2, findsetting.FindValueOf("par_com2"), treeView1.Nodes[4]);
                    testKomunikace(3, findsetting.FindValueOf("par_com3"), treeView1.Nodes[4]);
                    testKomunikace(4, findsetting.FindValueOf("par_com4"), treeView1.Nodes[4]);



                    // Runs after the port tests, while the same four PC ports are free again.
                    TestLED(treeView1.Nodes[4]);
                    Application.DoEvents();
                }


                if (treeView1.Nodes[5].Checked == true)
                {
                    // Re-applies the IP from mac before the manual check and the telnet RTC step,
                    // which both reach the module through moduleip.
                    SetmoduleIP();
                    ManualSetRTC(treeView1.Nodes[5]);
                    RTCviaTelnet(treeView1.Nodes[5]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[6].Checked == true)
                {
                    // Uploads the protocol and log, then runs the final file upload and the label
                    // prompt.
                    FinalTest(treeView1.Nodes[6]);
                    Application.DoEvents();
                }
            }

            // Power goes off whatever the outcome, including the duplicate-serial path.
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            Thread.Sleep(100);

            // Both branches show the same three-way choice and differ only in the message. Yes
            // returns true and Start loops; Cancel returns false and Start stops. No closes the
            // form and then falls through to the return false below.
            if (error)
            {

                string zprava = "Špatné iPLC !!!\r\n Chcete pokračovat výrobou dalšího iPLC? ";
                string hlaska = "Výrobní test";
                MessageBoxButtons buttons = MessageBoxButtons.YesNoCancel;
                MessageBoxIcon ikona = MessageBoxIcon.Asterisk;
                DialogResult dialogResult = MessageBox.Show(zprava, hlaska, buttons, ikona);

                if (dialogResult == DialogResult.No)
                {
                    this.Close();
                    
                }
                if (dialogResult == DialogResult.Yes)
                {
                    return true;
                }
                if (dialogResult == DialogResult.Cancel)
                {
                    return false;
                }
            }
            else
            {
                string zprava = "iPLC bylo otestováno!\r\n Chcete pokračovat výrobou dalšího iPLC? ";
                string hlaska = "Výrobní test";
                MessageBoxButtons buttons = MessageBoxButtons.YesNoCancel;
                MessageBoxIcon ikona = MessageBoxIcon.Asterisk;
                DialogResult dialogResult = MessageBox.Show(zprava, hlaska, buttons, ikona);

                if (dialogResult == DialogResult.No)
                {
                    this.Close();
                    
                }
                if (dialogResult == DialogResult.Yes)
                {
                    return true;
                }
                if (dialogResult == DialogResult.Cancel)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Assigns the module IP by MAC through CHIPTOOL. If SetIP returns false, nothing is logged
        /// and moduleip keeps its previous value, which is empty for the first unit.
        /// </summary>
        private void SetmoduleIP()
        {
            CHIPTOOL chiptool = new CHIPTOOL();
            Writelog("Set IP");
            if (chiptool.SetIP(mac) == true)
            {
                // Gives the module 2 seconds to take the new address before moduleip is switched
                // to the configured module address.
                Thread.Sleep(2000);
                Writelog("Proběhlo nastavení IP adresy pomocí mac " + mac + " na adresu 192.168.1.37");
                moduleip = findsetting.FindValueOf("iPLCIP");
            }
        }

        /// <summary>
        /// Lists the module's FTP root and deletes every listed file. It tries the "ftp" account
        /// first and falls back to the second account if the listing fails. Any exception, such as
        /// a listed name shorter than three characters, is caught and written to the log.
        /// </summary>
        private void DeleteFiles(TreeNode node)
        {
            // FTPGetFileList rewrites error in both directions, so the value on entry is saved and
            // ORed back at the end.
            bool errorbefore = error;
            try
            {
                Writelog("Pokus o přihlášení FTP pomocí ftp ftp");
                // Sets error true when the listing fails, which selects the fallback branch below.
                this.FTPGetFileList(filelist, "ftp", "ftp");
                if (error)
                {
                    Writelog("Pokus o přihlášení FTP pomocí FTP_USER_PLACEHOLDER");
                    // On success this refills filelist, and the loop below deletes with the same
                    // account.
                    this.FTPGetFileList(filelist, "FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");
                    if (error)
                    {
                        node.Checked = false;
                    }
                    else
                    {
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        error = false;

                        // The node turns green and error is cleared before the deletes. A failed
                        // delete in this branch still sets error, which is merged at the end of
                        // the method.
                        foreach (string item in filelist)
                        {
                            string deletefile = item.Substring(3, item.Length - 3);
                            FTPDeleteFile("ftp://" + moduleip + "//A:/" + deletefile, "FTP_USER_PLACEHOLDER", "FTP_PASSWORD_PLACEHOLDER");
                        }
                    }
                    // After a fallback attempt, successful or not, the module is power-cycled and
                    // given its IP again before the next step.
                    RestartModule();
                    SetmoduleIP();

                }
                else
                {
                    Writelog("Pokus o přihlášení FTP pomocí ftp ftp");
                    foreach (string item in filelist)
                    {
                        string deletefile = item.Substring(3, item.Length - 3);
                        FTPDeleteFile("ftp://" + moduleip + "//A:/" + deletefile, "ftp", "ftp");
                    }

                    // FTPDeleteFile only ever sets error, so error here means at least one delete
                    // failed.
                    if (error)
                    {
                        node.Checked = false;
                    }
                    else
                    {
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        Writeprotocol("DEL", "Delete file from ftp", "OK");
                        error = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Writelog(ex.ToString());

            }
            // Merges a failure from before this step with any failure in it.
            error = errorbefore | error;
        }

        /// <summary>
        /// Reads the test project folder from the server (parameter 73) and uploads every top-level
        /// file in it to the module over FTP as "ftp"/"ftp". The node turns green or red.
        /// </summary>
        private void UploadTestFiles(TreeNode node)
        {
            bool errorbefore = error;
            // The folder path is taken from the first line of the reply.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Testovací Projekt - parametr 73: " + datafromserver[0]);
            // Collapses doubled backslashes in the reply, so a path written as "C:\\\\dir" in the
            // reply becomes "C:\\dir" with a single separator.
            string testfolder = datafromserver[0].Replace("\\\\", "\\");
            // The folder must exist: Directory.GetFiles throws otherwise. Subfolders are not
            // uploaded.
            string[] filesToOpen = Directory.GetFiles(testfolder);

            // FTPUploadfile resets error at the start of every call, so failures are collected in
            // chybauploadu. Otherwise a successful last file would hide an earlier failed one.
            bool chybauploadu = false;
            foreach (string filetoopen in filesToOpen)
            {
                this.FTPUploadfile(filetoopen, "ftp", "ftp");
                chybauploadu = chybauploadu || error;
            }
            error = error || chybauploadu;
            if (!error)
            {
                Writeprotocol("FILES", "Upload test files from " + testfolder, "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("FILES", "Upload test files " + testfolder, "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                // Unchecks every node, so the steps after this one are skipped for this unit.
                this.ShowError();
            }
            error = errorbefore | error;
        }

        /// <summary>
        /// Same as UploadTestFiles but takes the folder from server parameter 114. It first clears
        /// the module's files through DeleteFiles, which also colours the same node and may
        /// power-cycle the module.
        /// </summary>
        private void UploadFinalFiles(TreeNode node)
        {
            bool errorbefore = error;
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=114", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Testovací Projekt - parametr 114: " + datafromserver[0]);
            string testfolder = datafromserver[0].Replace("\\\\", "\\");
            // Runs before Directory.GetFiles, so the module is emptied even if the local folder
            // turns out not to exist.
            DeleteFiles(node);
            string[] filesToOpen = Directory.GetFiles(testfolder);

            bool chybauploadu = false;
            foreach (string filetoopen in filesToOpen)
            {
                this.FTPUploadfile(filetoopen, "ftp", "ftp");
                chybauploadu = chybauploadu || error;
            }
            error = error || chybauploadu;
            if (!error)
            {
                Writeprotocol("FILES", "Upload final files from " + testfolder, "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("FILES", "Upload final files " + testfolder, "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                this.ShowError();
            }
            error = errorbefore | error;

            // Waits 2 seconds after the last upload before FinalTest continues with the label
            // prompt.
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Uploads one local file into the module's "A:" root under the same file name. It clears
        /// error first, then logs OK; on any exception, including a missing local file or an FTP
        /// timeout, it logs ERROR and calls ShowError(), which sets error and unchecks every node.
        /// </summary>
        private void FTPUploadfile(string filetoupload, string user, string password)
        {
            error = false;
            try
            {
                // create the ftp request, and set the properties we need

                FileInfo fileinfo = new FileInfo(filetoupload);

                FtpWebRequest ftpRequest;
                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + moduleip + "/A:/" + fileinfo.Name));
                ftpRequest.Credentials = new NetworkCredential(user, password);
                // A new connection for each file, with a 5 second timeout on the request.
                ftpRequest.KeepAlive = false;
                ftpRequest.Timeout = 5000;
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.UseBinary = true;
                // The length is declared up front from FileInfo, so the bytes streamed below must
                // match the file's current size.
                ftpRequest.ContentLength = fileinfo.Length;

                // Create a Buffer and Byte Count
                int buffLength = 2048;
                int buffReadCount = 0;
                byte[] buff = new Byte[buffLength];

                Thread.Sleep(200);

                // Streams for read/write
                FileStream fileStream = fileinfo.OpenRead();
                Thread.Sleep(200);
                Stream ftpStream = ftpRequest.GetRequestStream();

                // read localstream into buffer
                buffReadCount = fileStream.Read(buff, 0, buffLength);
                //loop till done!
                while (buffReadCount != 0)
                {
                    // Copies in 2048-byte chunks until Read returns 0. For example, a 5000-byte
                    // file is written as 2048, 2048 and then 904 bytes.
                    ftpStream.Write(buff, 0, buffReadCount);
                    buffReadCount = fileStream.Read(buff, 0, buffLength);
                }

                ftpStream.Close();
                fileStream.Close();

                // Reached only after both streams are closed, which is where the upload finishes.
                TbLog.AppendText(DateTime.Now.ToString() + " Uploading file: " + filetoupload.ToString() + " OK\r\n");

            }
            catch { TbLog.AppendText(DateTime.Now.ToString() + " Uploading file : " + filetoupload.ToString() + " ERROR\r\n"); this.ShowError(); }
        }







        /// <summary>
        /// Fetches the name list of the module's FTP root into the filelist field. It sets error
        /// false on success and true on any failure, so callers see only this call's result.
        /// </summary>
        private void FTPGetFileList(string[] FTPFileList, string user, string password)
        {
            FtpWebRequest ftpwebrequest;
            try
            {
                ftpwebrequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "//A:"));
                ftpwebrequest.Credentials = new NetworkCredential(user, password);
                ftpwebrequest.Timeout = 1000;
                ftpwebrequest.KeepAlive = true;
                ftpwebrequest.Method = WebRequestMethods.Ftp.ListDirectory;
                ftpwebrequest.UseBinary = true;
                // Active mode: the module opens the data connection back to this PC.
                ftpwebrequest.UsePassive = false;
                using (FtpWebResponse response = (FtpWebResponse)ftpwebrequest.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        // Empty lines are dropped, so an empty root gives an empty filelist and
                        // DeleteFiles then deletes nothing.
                        filelist = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string filename in filelist)
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : " + filename + "\r\n");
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

            ftpwebrequest = null;
        }

        /// <summary>
        /// Deletes one file given as a full FTP address. It logs OK or ERROR and sets error only on
        /// failure, never clearing it, so a batch of deletes reports whether any of them failed.
        /// </summary>
        private void FTPDeleteFile(string filename, string user, string password)
        {
            try
            {
                FtpWebRequest ftpwebrequest = (FtpWebRequest)WebRequest.Create(new Uri(filename));
                ftpwebrequest.Credentials = new NetworkCredential(user, password);
                ftpwebrequest.Method = WebRequestMethods.Ftp.DeleteFile;
                ftpwebrequest.UsePassive = false;
                ftpwebrequest.UseBinary = true;
                ftpwebrequest.Timeout = 3000;
                ftpwebrequest.KeepAlive = true;
                ftpwebrequest.EnableSsl = false;
                // The response is closed straight away; only the lack of an exception counts as
                // success.
                FtpWebResponse ftpresponse = (FtpWebResponse)ftpwebrequest.GetResponse();
                ftpresponse.Close();
                ftpwebrequest = null;
                TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + " |OK|\r\n");
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + " |ERROR|\r\n");
                error = true;
            }

        }

        /// <summary>
        /// Starts the whole test session from inside the Load handler.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        private void FormUI010_FormClosed(object sender, FormClosedEventArgs e)
        {
        }





        // ============ MERENI POWER ======================================================================================================

        private void MinPowerTest(TreeNode node)
        {
            // Sets CH1 to 24 V with a 2 A limit and switches it on, with 100 ms between commands.
            RIGOLDP832A.writeLine(":INST CH1");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 2.0");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 24");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH1,24V,2.0A,ON\r\n");
            // Waits 20 seconds for the module's power draw to settle before the measurement.
            Thread.Sleep(20000);
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            try
            {
                minpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
                // Passes only strictly inside the window: 1.53 passes, while exactly 1.2 or 1.9
                // fails.
                if (minpower > 1.2 && minpower < 1.9)
                {
                    Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (1.2W - 1.9W) ", "OK");
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W " + "\t\t" + "|OK|" + "\r\n");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                }
                else
                {
                    Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (1.2W - 1.9W) ", "BAD");
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W " + "\t\t" + "|BAD|" + "\r\n");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    this.ShowError();
                }
            }
            catch
            {
                // Reached when the reading can't be parsed; minpower then still holds the previous
                // value, which is what gets logged.
                Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (2.7W - 6.0W) ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W " + "\t\t" + "|BAD|" + "\r\n");
                this.ShowError();
            }
        }




        //======= KOMUNIKACE --RS485 ===============================================================================================

        private bool testKomunikace(int PLCport, string PCcom, TreeNode node)
        {
            // Powers the module and waits 8 seconds before listening on the PC port.
            RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n");
            Thread.Sleep(8000);

            com1 = 0;
            com1 = testcom(PLCport, PCcom);

            string zprava = "Chyba komunikace:\r\n\n";
            switch (com1)
            {
                case 0:
                    zprava += "COM - netestován\r\n";
                    break;
                case 1:
                    zprava += "COM - OK\r\n";
                    break;
                case 2:
                    zprava += "kabel COM je špatně zapojen\r\n";
                    break;
                case 3:
                    zprava += "kabel COM je špatně zapojen\r\n";
                    break;
                case 4:
                    zprava += "kabel COM je špatně zapojen\r\n";
                    break;
                case 5:
                    zprava += "COM - nemá připojen kabel označený názvem COM nebo NEKOMUNIKUJE\r\n";
                    break;

            }
            zprava += " Otestovat Znovu ? ";

            // The port passes only when testcom's code equals the PLC port number. For example,
            // testKomunikace(2, ...) passes only when the traffic matched the second pattern (code
            // 2); a timeout gives 5 and fails.
            if (com1 != PLCport)
            {
                Writeprotocol("COM", PLCport.ToString() + " communication test ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " ERROR" + "\r\n");
                node.BackColor = Color.Red;
                node.Checked = false;
                this.ShowError();
                return false;
            }
            else
            {
                Writeprotocol("COM", PLCport.ToString() + " communication test ", "OK");
                TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " OK" + "\r\n");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
        }

        /// <summary>
        /// Listens on the given PC port until one of four fixed hex patterns shows up in at least 8
        /// received bytes. It then writes the matching fixed reply and returns 1 to 4 for the
        /// pattern; a timeout or read error returns 5.
        /// </summary>
        private int testcom(int port, string com)
        {
            // The shared port must be closed before its name and settings can be changed.
            while (test.IsOpen)
            {
                test.Close();
                Thread.Sleep(200);
            }
            int returnhodnota;
            int odpoved;
            string prectenobajt;
            try
            {
                test.PortName = com;
                test.BaudRate = 9600;
                test.DataBits = 8;
                test.Parity = Parity.None;
                test.StopBits = StopBits.One;
                test.WriteBufferSize = 30000;
                // Each byte read waits up to 12 seconds; the first one to time out ends the loop
                // with code 5.
                test.ReadTimeout = 12000;
                test.Open();
                Writelog("Port " + com + " otevřen.");

            }
            catch (Exception ex)
            {
                // If opening fails, the method still continues: the first ReadByte then throws,
                // and the result is 5.
                this.ShowError("Nebylo možné port " + com + " otevřít" + ex);

            }

            returnhodnota = 5;
            prectenobajt = "";
            do
            {
                try
                {
                    odpoved = test.ReadByte();
                    // Each byte becomes two uppercase hex digits, so 4 bytes read give 8
                    // characters of prectenobajt.
                    string hexOutput = String.Format("{0:X2}", (odpoved));
                    prectenobajt += hexOutput;
                }
                catch
                {
                    returnhodnota = 5;
                    break;
                }
            }
            // The loop continues until some pattern is present and at least 16 hex characters (8
            // bytes) have been read. For example, bytes 01 03 00 0B followed by four more end the
            // loop; the pattern may sit anywhere in the text, not only at its start.
            while ((prectenobajt.IndexOf("0103000A", 0) <= -1 || prectenobajt.Length < 16)
                    && (prectenobajt.IndexOf("0103000B", 0) <= -1 || prectenobajt.Length < 16)
                    && (prectenobajt.IndexOf("0103000C", 0) <= -1 || prectenobajt.Length < 16)
                    && (prectenobajt.IndexOf("0103000D", 0) <= -1 || prectenobajt.Length < 16));


            // The four checks run in order and each can overwrite returnhodnota, so if the text
            // holds several patterns, the last one matched wins.
            if (prectenobajt.IndexOf("0103000A", 0) > -1)
            {
                byte[] poslatbajt = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                test.Write(poslatbajt, 0, poslatbajt.Length);
                returnhodnota = 1;
            }
            if (prectenobajt.IndexOf("0103000B", 0) > -1)
            {
                byte[] poslatbajt = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                test.Write(poslatbajt, 0, poslatbajt.Length);
                returnhodnota = 2;
            }
            if (prectenobajt.IndexOf("0103000C", 0) > -1)
            {
                byte[] poslatbajt = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                test.Write(poslatbajt, 0, poslatbajt.Length);
                returnhodnota = 3;
            }
            if (prectenobajt.IndexOf("0103000D", 0) > -1)
            {
                byte[] poslatbajt = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 };
                test.Write(poslatbajt, 0, poslatbajt.Length);
                returnhodnota = 4;
            }

            // The port is closed before returning, so the next testcom call or TestLED can open
            // the same PC port.
            try
            {
                test.Close();
            }
            catch (Exception ex)
            {
                this.ShowError("Nebylo možné port " + com + " zavřít" + ex);

            }

            return returnhodnota;

        }

        //======== testBeeper ==================================================================================================

        private void RestartModule()
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            Thread.Sleep(5000);

            RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON\r\n");
            Thread.Sleep(20000);
        }

        /// <summary>
        /// Asks the operator whether the beeper sounded; any answer other than Yes fails the step
        /// through ShowError().
        /// </summary>
        private void TestBeeper(TreeNode node)
        {
            string zprava = "Byl slyšet pípák?";
            string hlaska = "Test Beeper";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon ikona = MessageBoxIcon.Asterisk;
            DialogResult dialogResult = MessageBox.Show(zprava, hlaska, buttons, ikona);

            if (dialogResult == DialogResult.Yes)
            {
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                Writeprotocol("BEEPER", "Beeper test ", "OK");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  OK " + "\r\n");
            }
            else
            {
                Writeprotocol("BEEPER", "Beeper test ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  ERROR " + "\r\n");
                node.BackColor = Color.Red;
                node.Checked = false;
                this.ShowError();
            }
        }

        //======== shoeERROR ===================================================================================================

        private void ShowError()
        {
            // Unchecks every node so that Test skips all later steps. Unlike ShowError(string), it
            // shows no dialog and writes no protocol line.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = false;
            }
            error = true;
        }


        //======== testLED =====================================================================================================
        
        private void TestLED(TreeNode node)
        {
            // Opens all four PC COM ports and answers any traffic on them through the testkontrola
            // handlers, while the operator judges whether the communication LEDs blink. The ports
            // are closed after the answer.
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC LED Test ..." + "\r\n");

            // New local SerialPort objects are separate from the shared test port, which testcom
            // has already closed.
            SerialPort com8 = new SerialPort();
            if (!com8.IsOpen)
            {
                com8.PortName = findsetting.FindValueOf("par_com1");
                com8.BaudRate = 9600;
                com8.DataBits = 8;
                com8.Parity = Parity.None;
                com8.StopBits = StopBits.One;
                com8.WriteBufferSize = 30000;
                com8.Close();

                com8.Open();
                com8.DiscardOutBuffer();
                com8.DiscardInBuffer();
                // The timeout is set after Open; it doesn't affect the handlers, which read with
                // ReadExisting.
                com8.ReadTimeout = 50;

            }
            else
            {

                com8.Close();
                com8.Open();
            }
            // Each PC port gets the handler whose fixed reply matches its place in the order
            // par_com1 to par_com4, the same reply testcom sends for that pattern.
            com8.DataReceived += new SerialDataReceivedEventHandler(testkontrola1);

            SerialPort com9 = new SerialPort();
            if (!com9.IsOpen)
            {
                com9.PortName = findsetting.FindValueOf("par_com2");
                com9.BaudRate = 9600;
                com9.DataBits = 8;
                com9.Parity = Parity.None;
                com9.StopBits = StopBits.One;
                com9.WriteBufferSize = 30000;
                com9.Close();

                com9.Open();
                com9.DiscardOutBuffer();
                com9.DiscardInBuffer();
                com9.ReadTimeout = 50;

            }
            else
            {

                com9.Close();
                com9.Open();
            }
            com9.DataReceived += new SerialDataReceivedEventHandler(testkontrola2);

            SerialPort com10 = new SerialPort();
            if (!com10.IsOpen)
            {
                com10.PortName = findsetting.FindValueOf("par_com3");
                com10.BaudRate = 9600;
                com10.DataBits = 8;
                com10.Parity = Parity.None;
                com10.StopBits = StopBits.One;
                com10.WriteBufferSize = 30000;
                com10.Close();

                com10.Open();
                com10.DiscardOutBuffer();
                com10.DiscardInBuffer();
                com10.ReadTimeout = 50;

            }
            else
            {

                com10.Close();
                com10.Open();
            }
            com10.DataReceived += new SerialDataReceivedEventHandler(testkontrola3);

            SerialPort com7 = new SerialPort();
            if (!com7.IsOpen)
            {
                com7.PortName = findsetting.FindValueOf("par_com4");
                com7.BaudRate = 9600;
                com7.DataBits = 8;
                com7.Parity = Parity.None;
                com7.StopBits = StopBits.One;
                com7.WriteBufferSize = 30000;
                com7.Close();

                com7.Open();
                com7.DiscardOutBuffer();
                com7.DiscardInBuffer();
                com7.ReadTimeout = 50;

            }
            else
            {

                com7.Close();
                com7.Open();
            }
            com7.DataReceived += new SerialDataReceivedEventHandler(testkontrola4);

            string zprava = "Blikají všechny komunikační diody?";
            string hlaska = "Test LED";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon ikona = MessageBoxIcon.Asterisk;
            // The modal dialog keeps the ports open, and the handlers keep answering, until the
            // operator chooses.
            DialogResult dialogResult = MessageBox.Show(zprava, hlaska, buttons, ikona);

            if (dialogResult == DialogResult.Yes)
            {
                node.Checked = false;
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  OK " + "\r\n");
                Writeprotocol("COM LED", "Comm LED test", "OK");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  ERROR " + "\r\n");
                Writeprotocol("COM LED", "Comm LED test", "BAD");

                node.BackColor = Color.Red;
                node.Checked = false;
                this.ShowError();
            }

            // Closing the ports while a handler may still be running can make its Write throw; the
            // handlers swallow that.
            com8.Close(); com9.Close(); com10.Close(); com7.Close();

        }
        /// <summary>
        /// DataReceived handler for the par_com1 port, raised on a secondary thread by SerialPort.
        /// It waits briefly, discards whatever has arrived, and answers with the same fixed bytes
        /// testcom sends for pattern 1.
        /// </summary>
        private void testkontrola1(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;

                // The 40 ms pause lets the rest of a frame arrive, so one read usually takes the
                // whole frame and the handler sends one reply per frame.
                Thread.Sleep(40);
                string outstring = sp.ReadExisting();
                byte[] writebyte = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                sp.Write(writebyte, 0, writebyte.Length);
            }
            catch { }
        }
        /// <summary>
        /// Same as testkontrola1 for par_com2, with the reply testcom sends for pattern 2.
        /// </summary>
        private void testkontrola2(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;

                Thread.Sleep(40);
                string outstring = sp.ReadExisting();
                byte[] writebyte = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                sp.Write(writebyte, 0, writebyte.Length);
            }
            catch { }

        }
        /// <summary>
        /// Same as testkontrola1 for par_com3, with the reply testcom sends for pattern 3.
        /// </summary>
        private void testkontrola3(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;

                Thread.Sleep(40);
                string outstring = sp.ReadExisting();
                byte[] writebyte = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                sp.Write(writebyte, 0, writebyte.Length);
            }
            catch { }

        }
        /// <summary>
        /// Same as testkontrola1 for par_com4, with the reply testcom sends for pattern 4.
        /// </summary>
        private void testkontrola4(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;

                Thread.Sleep(40);
                string outstring = sp.ReadExisting();
                byte[] writebyte = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 };
                sp.Write(writebyte, 0, writebyte.Length);
            }
            catch { }

        }

        //======= FINALtest ======================================================================================================

        private void FinalTest(TreeNode node)
        {
            // Sent before UploadFinalFiles, so the uploaded protocol and log contain nothing from
            // the final file upload.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtocol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

            SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtocol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);

            SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "protocol", TbProtocol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "log", TbLog.Text, error);
            // Points FTP at the configured module address directly, whether or not SetmoduleIP
            // succeeded earlier.
            moduleip = findsetting.FindValueOf("iPLCIP");

            // Marks node 7, "Save protocol", rather than the node passed in.
            this.UploadFinalFiles(treeView1.Nodes[7]);

            if (FormStart.printOKlabel)
            {
                string hlaska = "Chcete vytisknout označovací štítek?";
                string title = "Označovací štítek";
                MessageBoxButtons buttons = MessageBoxButtons.YesNo;
                MessageBoxIcon icon = MessageBoxIcon.Asterisk;
                DialogResult dialogResult = MessageBox.Show(hlaska, title, buttons, icon);

                if (dialogResult == DialogResult.Yes)
                {
                    PrintInfoLabel();
                }
                else
                {
                    // Declining clears the session-wide flag, so no later unit in this session is
                    // asked again.
                    FormStart.printOKlabel = false;
                }
            }
        }

        //================================  Vhodnadeska ==========
        private bool Vhodnadeska(string idvyrobku, string DPSserial)
        {
            try
            {
                string[] deskyzestromu = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The first line of each reply is blanked, and the loops skip blank lines, so only
                // the lines after it take part in the match.
                deskyzestromu[0] = "";
                string[] deskyheder = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                deskyheder[0] = "";

                string[] deskatestovana = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSserial, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                deskatestovana[0] = "";

                foreach (string deska in deskyzestromu)
                {

                    if ((deska != ""))
                    {
                        if (deska.Split(';')[0] == deskatestovana[1].Split(';')[1])
                        {

                            return true;
                        }

                    }
                }
                foreach (string deska in deskyzestromu)
                {

                    if ((deska != ""))
                    {
                        // Shows the message once for each component whose second field equals the
                        // seventh field of the first firmware line.
                        if (deska.Split(';')[1] == deskyheder[1].Split(';')[6])
                        {

                            MessageBox.Show("Musí být použita deska: "+deskyheder[1].Split(';')[6]);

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
        /// Opens a PictureBox's ImageLocation with the shell's default program; senders that aren't
        /// PictureBoxes are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            if (pb != null)
            {
                Process.Start(pb.ImageLocation);
            }
        }

        //====================================================================================================================================================


        //============================================= UPRAVA PROTOKOLU ==================================================================================

        private void createprotokol()
        {

            // Starts a new unit's log and protocol; the protocol begins with a header line and the
            // user's name.
            TbLog.Clear();
            TbLog.Refresh();
            TbProtocol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------" + "\r\n";
            TbProtocol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");

        }
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            // DoEvents lets the log repaint during the long blocking sleeps, since the whole
            // session runs on the UI thread.
            System.Windows.Forms.Application.DoEvents();
            TbLog.Refresh();
        }
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string pomstring = fce + ": " + message + "";
            // Pads "fce: message" with spaces to 70 characters so the status columns line up. For
            // example, "DEL: Delete file from ftp" has 25 characters and gets 45 spaces; text
            // longer than 70 gets no padding and isn't cut.
            int pozadovanadelka = 70 - pomstring.Length;
            string vypisvprotokolu = pomstring;
            for (int i = 0; i < pozadovanadelka; i++)
            {
                vypisvprotokolu = vypisvprotokolu + " ";
            }

            TbProtocol.AppendText(DateTime.Now.ToString() + " " + vypisvprotokolu + "|" + Status + "|" + "\r\n");
            System.Windows.Forms.Application.DoEvents();
        }
        private void StartTestRigol()
        {
            // Connects on the fixed port 5555, regardless of the RigolDP832APort setting used in
            // Start.
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            // Only when the identity reply contains the expected text is CH1 preset to 24 V and 1
            // A, with the output still off; otherwise the operator is only warned and the test
            // goes on.
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");
                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");
                Thread.Sleep(100);
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }


        }
        /// <summary>
        /// Reports only the first error of a unit. While error is false, it asks whether to print
        /// an error label, writes the message to the protocol, unchecks every node and sets error;
        /// once error is true, it does nothing.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                FormWhatDoNext whatdonext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                whatdonext.ShowDialog();
                // FormStart.returnvalue 1 means print; 3 and any other value mean no label.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters makes the two fixed-size substrings safe. For
                        // example, "Nastavení RTC ERROR" (19 characters) fills text1 with the
                        // message plus 41 spaces and text2 with 70 spaces.
                        chyba = chyba.PadRight(130, ' ');
                        string nazev = "ERROR: ";
                        string text1 = chyba.Substring(0, 60);
                        string text2 = chyba.Substring(60, 70);
                        string user = FormStart.uzivatelJmeno;
                        string date = DateTime.Now.ToString();
                        string serialnumber = DPSmainserialnumber;
                        string info = DPSmainserialnumber;
                        string prefix = "ERROR";
                        string pocet = "1";
                        string tiskarna = FormStart.printerNAME;

                        PrintLabelviamng printlabel = new PrintLabelviamng();
                        printlabel.Print(nazev, text1, text2, user, date, serialnumber, info, prefix, pocet, tiskarna);

                        break;

                    case 3:

                        break;
                }
                // After a printed label, chyba carries its padding of up to 130 characters into
                // this line.
                TbProtocol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;

            }
        }
        /// <summary>
        /// Prints the pass label: it shows the product id, the main and processor board serials and
        /// the MAC, and uses the last six characters of the MAC as its serial.
        /// </summary>
        private void PrintInfoLabel()
        {
            string nazev = "PN:" + FormStart.moduleID;
            string text1 = "Otestováno";
            string text2 = "MainDPS:" + DPSmainserialnumber + " + PlcDPS:" + DPSplcserialnumber;
            string user = FormStart.uzivatelJmeno;
            string date = DateTime.Now.ToString();
            // A mac shorter than six characters makes Substring throw here.
            string serialnumber = mac.Substring(mac.Length - 6, 6); ;
            string info = "MAC " + mac;
            string prefix = "TESTED";
            string pocet = "1";
            string tiskarna = FormStart.printerNAME;



            PrintLabelviamng printlabel = new PrintLabelviamng();
            printlabel.Print(nazev, text1, text2, user, date, serialnumber, info, prefix, pocet, tiskarna);

        }

        //===========================================TESTFW==============================================================================================


        private bool MaNahranyFW(string SerialNumber)
        {
            try
            {
                // Serials are padded to at least five digits for the queries. For example, "42" is
                // sent as "00042".
                string pomstring = SerialNumber.PadLeft(5, '0');
                string[] deskyzestromu = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber.PadLeft(5, '0'), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                deskyzestromu[0] = "";

                string[] dps_vc_firmware_nazev = SERVER.SEND("galsavel_vyroba/dps_info.php?type=ma_deska_polotovar&dps_vc=" + SerialNumber.PadLeft(5, '0'), "").Split(new string[] { ";" }, StringSplitOptions.None);
                foreach (string deska in deskyzestromu)
                {
                    string[] hodnoty = deska.Split(';');

                    try
                    {
                        // The inner catch skips short or non-numeric lines, so one bad line
                        // doesn't end the search.
                        if (Int32.Parse(hodnoty[5]) > 0)
                        {
                            Writelog("DPS: " + SerialNumber + " je vhodná pro tento výrobek. Deska ma nahrany FW.");
                            return true;
                        }
                    }
                    catch { }

                }
                Writelog("DPS: " + SerialNumber + " nema nahrany zadny fw.");
                return false;

            }

            catch
            {
                return false;
            }

        }


        /// <summary>
        /// Opens a new telnet connection, replacing the field, and logs in with a 5 second timeout.
        /// Success is decided only by the reply containing "logged in"; a failure goes through
        /// ShowError(string).
        /// </summary>
        private bool OpenTelnet(string IP, int Port, string user, string password)
        {
            Writelog("TELNET: connecting...");
            telnet = new TelnetConnection("" + IP, Port);
            string s = telnet.Login("" + user, "" + password, 5000);
            Writelog("TELNET: " + s);
            string prompt = s.TrimEnd(new char[0]) + "";

            if (s.Contains("logged in"))
            {
                Writelog(telnet.Read() + "TELNET: logged in TELNET");
                return true;
            }
            else
            {
                Writelog(telnet.Read() + "TELNET: connection ERROR!");
                ShowError("TELNET: connection ERROR!");
                return false;
            }
        }


        private string Writetelnet(string message)
        {
            telnet.WriteLine(message);
            Writelog("TELNET WRITE: " + message);
            // Waits a fixed 2 seconds for the module to answer before reading, so each command
            // costs at least 2 seconds.
            Thread.Sleep(2000);
            string prectenostring = telnet.Read();
            Writelog("TELNET READ: " + prectenostring);
            return prectenostring;

        }
        private string Readtelnet()
        {
            Thread.Sleep(1000);
            // CR and LF become spaces, so a reply of several lines fits on one log line.
            string cteni = telnet.Read().Replace('\r', ' ').Replace('\n', ' ');
            Writelog("TELNET READ: " + cteni);
            return cteni;
        }

        /// <summary>
        /// Sets the module's clock over telnet from the PC's UTC time and runs the module's RTC
        /// test. It then power-cycles the module, reconnects, and checks that the module still
        /// reports the current UTC hour:minute and day.month.
        /// </summary>
        private void RTCviaTelnet(TreeNode node)
        {

            // If the first login leaves the connection down, a single second attempt is made.
            OpenTelnet(moduleip, 23, "tel", "tel");
            if (!telnet.IsConnected)
            {
                OpenTelnet(moduleip, 23, "tel", "tel");
            }
            string write;

            // Day and month aren't padded here. For example, day 7 of month 4 is sent as "date
            // 7.4.<year>".
            write = "date " + DateTime.UtcNow.Day + "." + DateTime.UtcNow.Month + "." + DateTime.UtcNow.Year;

            string cteni = Writetelnet(write);
            Thread.Sleep(2000);

            write = "date setRTC";
            Writetelnet(write);
            Thread.Sleep(2000);

            // Time is zero-padded. For example, 9:05:03 UTC is sent as "time 09:05:03".
            write = "time " + DateTime.UtcNow.Hour.ToString().PadLeft(2, '0') + ":" + DateTime.UtcNow.Minute.ToString().PadLeft(2, '0') + ":" + DateTime.UtcNow.Second.ToString().PadLeft(2, '0');
            Writetelnet(write);
            Thread.Sleep(1000);

            write = "time setRTC";
            Writetelnet(write);
            Thread.Sleep(2000);

            write = "test_RTC 2";
            Writetelnet(write);
            Thread.Sleep(2000);
            // The reply to "test_RTC 2" is read after a further wait and only logged; it doesn't
            // affect pass or fail.
            string hodnotapresne = Readtelnet();
            Writelog(hodnotapresne);
            // The power cycle shows whether the RTC kept the time without power.
            RestartModule();

            OpenTelnet(moduleip, 23, "tel", "tel");
            if (!telnet.IsConnected)
            {
                OpenTelnet(moduleip, 23, "tel", "tel");
            }

            write = "\r\n";
            Writetelnet(write);
            Thread.Sleep(2000);
            write = "time";
            // The expected hour:minute is taken just before the query, so the check passes only
            // while the module's reply contains the PC's current UTC minute.
            string porovnani = DateTime.UtcNow.Hour.ToString().PadLeft(2, '0') + ":" + DateTime.UtcNow.Minute.ToString().PadLeft(2, '0');
            if (Writetelnet(write).Contains(porovnani)) { }
            else
            {
                Writelog("Set RTC ERROR");
                Writeprotocol("RTC", "Set RTC", "ERROR");
                node.BackColor = Color.Red;
                this.ShowError("Nastavení RTC ERROR");
            }

            write = "date";
            // Here day and month are zero-padded, so day 7 of month 4 is searched for as "07.04".
            string porovnatdatum = DateTime.UtcNow.Day.ToString().PadLeft(2, '0') + "." + DateTime.UtcNow.Month.ToString().PadLeft(2, '0');

            if (Writetelnet(write).Contains(porovnatdatum))
            {
                node.BackColor = Color.LightGreen;
                Writelog("Set RTC OK");
                Writeprotocol("RTC", "Set RTC", "OK");
            }
            else
            {
                Writelog("Set RTC ERROR");
                Writeprotocol("RTC", "Set RTC", "ERROR");
                node.BackColor = Color.Red;
                this.ShowError("Nastavení RTC ERROR");
            }
            node.Checked = false;
        }


        private void TbProtocol_Click(object sender, EventArgs e)
        {
            // A small splitter distance gives most of the width to the protocol box.
            splitContainer2.SplitterDistance = 100;
            this.Refresh();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // A large splitter distance gives most of the width to the log box.
            splitContainer2.SplitterDistance = 700;
            this.Refresh();
        }

        /// <summary>
        /// Returns the board's MAC. If the board info reply's second line has exactly eight ';'
        /// fields and the eighth isn't empty, it returns the part of that field before the first
        /// '~'. Otherwise it asks the server to allocate a MAC and returns the reply text
        /// unchanged.
        /// </summary>
        private string zjistiMac(string SNdeskaSmac)
        {
            string returnstring = "";
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            char[] delimiterChars =  { ';' };
            rozdelenaradka = datafromserver[1].Split(delimiterChars);

            //zkontroluju jestli nema mac
            if (rozdelenaradka.Length == 8 && rozdelenaradka[7] != "")
            {
                // The stored field may hold more than one value separated by '~'; only the first
                // is used.
                char[] delimiterChars2 ={'~'};
                string[] rozdelenamac = rozdelenaradka[7].Split(delimiterChars2);
                returnstring = rozdelenamac[0];
                Writelog("DPS: "+SNdeskaSmac+" Již obsahuje MAC adresu: " + returnstring);
                return returnstring;

            }
            if (returnstring == "")
            {
                string teststring = "galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + SNdeskaSmac + "&id_vyrobku=" + FormStart.moduleID;
                // Whatever the server sends back, including an empty string, becomes the MAC used
                // for SetIP and the label.
                returnstring = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + SNdeskaSmac + "&id_vyrobku=" + FormStart.moduleID, "");
                Writelog(" Pro DPS: "+SNdeskaSmac+" byla vygenerována nová mac adresa: "+ returnstring);
                return returnstring;

            }
            else return "ERROR";

        }

        /// <summary>
        /// The operator checks the buttons, their backlight and the user LED while setting the date
        /// and time by hand. No fails the step through ShowError(), and Yes passes it.
        /// </summary>
        private void ManualSetRTC(TreeNode node)
        {
            string zprava = "Zkontrolujte:\r\n- Funkčnost tlačítek nastavením data a času.\r\n- Podsvit tlačítek (MODRÉ)\r\n- Kontrola user LED";
            string hlaska = "Výrobní test";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon ikona = MessageBoxIcon.Asterisk;
            DialogResult dialogResult = MessageBox.Show(zprava, hlaska, buttons, ikona);

            if (dialogResult == DialogResult.No)
            {
                node.BackColor = Color.Red;
                node.Checked = false;
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC buttons :  ERROR " + "\r\n");
                Writeprotocol("BUT", "buttons test", "BAD");
                this.ShowError();
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC buttons :  OK " + "\r\n");
                Writeprotocol("BUT", "buttons test", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
        }
    }
}
