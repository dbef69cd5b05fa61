/*
 * Runs a functional test of one board per cycle, entirely on the UI thread. The Load event calls
 * Start, which readies the bench power supply and reads the board's serial from a QR dialog. Test
 * then runs the eleven tree steps in a fixed order over FTP, telnet, the serial port and the
 * supply, writing to the log box (TbLog) and the aligned protocol box (TbProtokol). The steps
 * share the error flag, moduleip and the telnet connection tc. ShowError is the common failure
 * path: it unchecks every node, so the remaining steps skip, while results are still sent to the
 * server and power is switched off. Operator answers come back through the static
 * FormStart.returnvalue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Diagnostics;
using scpioverlan;


using Modbus_Poll_CS;

namespace AutoTester3
{
    public partial class FormE1_HGP115 : Form
    {
        //Instance tøídy
        MinimalisticTelnet.TelnetConnection tc;

        /// <summary>
        /// Source of the configuration values read by key, such as the supply address, the module
        /// IP after restart, the COM port name and the fixture id.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// One serial port object reused by testcom; each call closes and reconfigures it before
        /// opening.
        /// </summary>
        System.IO.Ports.SerialPort test = new System.IO.Ports.SerialPort();
        /// <summary>
        /// SCPI-over-LAN link to the bench supply, used for power-up, the power reading, the
        /// restart and the final switch-off. Most writes are followed by a short sleep so commands
        /// do not arrive back to back.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new LANSCPI();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        
        /// <summary>
        /// Server client whose SEND replies are split into lines by the callers; most checks look
        /// only at the first line.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Only closed, in FormClosed; no other shown code uses it.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new modbus();
        ushort[] values = new ushort[1];

        //promìnné
        private bool error = false;
        /// <summary>
        /// Holds the fields of the row last split in FindDummyFWs.
        /// </summary>
        private string[] rozdelenaradka;

        /// <summary>
        /// Filled directly by FTPGetFileList, not through its parameter, then read by DeleteFiles
        /// and TestSD. It keeps the last listing until the next one replaces it.
        /// </summary>
        string[] filelist = null;
        /// <summary>
        /// Set by FindDummyFWs as "&lt;id&gt;;". CreateLabel trims the trailing semicolon before
        /// sending it, so "57;" becomes "57".
        /// </summary>
        private string uploadedFWID;
        /// <summary>
        /// Raw QR text for the main board, as scanned. Server queries use it without the zero
        /// padding that appears in the protocol line.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// First set from the clipboard by FindmoduleIP. After a successful upload and restart it
        /// is replaced by the HGP115IP setting, and all later FTP and telnet calls use that value.
        /// </summary>
        string moduleip = "";
        /// <summary>
        /// Taken from the clipboard after the MAC finder tool exits. CreateLabel takes its last six
        /// characters, so it must be at least six characters long when a pass label is printed.
        /// </summary>
        string macaddress = "";
        /// <summary>
        /// Kept across units, so when reading the supply fails, the BAD line shows the value left
        /// from the previous reading (0 on the first unit).
        /// </summary>
        private double minpower = 0;
        /// <summary>
        /// Shared buffer for server replies, overwritten by each query method.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Once the operator declines a pass label (or closes the prompt), it becomes false, and
        /// CreateLabel stops asking for every later unit in this form's lifetime.
        /// </summary>
        private bool printlabel = true;
        
        /// <summary>
        /// Konstruktor
        /// </summary>
        public FormE1_HGP115()
        {
            // Nothing else happens here; the test run starts from the Load event through
            // FormMain_Load.
            InitializeComponent();
          
        }

        /// <summary>
        /// Runs one session per board: clears the log, readies the tree, connects the supply and
        /// asks for the board serial. If no serial is given, it retries up to three scans in total,
        /// then closes the form. Otherwise it calls Test and jumps back to LOOP for the next board
        /// when Test returns true.
        /// </summary>
        private void Start()
        {
            // Static flag set at the start of every session; its readers are in FormStart's code.
            FormStart.printOKlabel = true;
            int attempt = 0;
        // Re-entered both after an empty scan and after each finished board, so every pass starts
        // with a fresh protocol header and a new QR prompt.
        LOOP:
            createprotokol();
            // Test re-checks all nodes anyway, so the designer's initial Checked states have no
            // effect at run time.
            foreach (TreeNode node in treeView1.Nodes)
            {
                // nastavi se "zaskrtnout" v tom protokolu, kere se ma pouzit pri generovani protokolu
                node.Checked = true;

                //treba nastavit nejakou barvu, kvuli prehlednosti
                node.BackColor = Color.LightGray;
            }

            // Clearing the selection and refreshing repaints the grey state before the blocking
            // dialogs that follow.
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            // Replaces the designer's fixed caption with the product name chosen in FormStart.
            this.Text = FormStart.moduleNAME;

            //Zobrazení obrázku
            findpic.FIND("automat", this.splitContainer3.Panel2, this.Name);
            
            //Connect Rigol DP832A
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")));
            // Pause after connecting, before StartTestRigol connects again on port 5555 and
            // queries the supply.
            Thread.Sleep(500);

            //Kill background process
            KillProcess killqbp = new KillProcess("qbp");

            //napajeni
            StartTestRigol();

            //Vlozit zaklasdni DPS QR
            FormStart.qrcode = null;
            // The dialog returns its result through the static FormStart.qrcode, which is set to
            // null just before so that a previous board's serial cannot be reused.
            FormQRCode formbc = new FormQRCode("Načti základní DPS");
            formbc.ShowDialog();
            // Null or empty if the operator closed the dialog without scanning.
            DPSmainserialnumber = FormStart.qrcode;
            // Padding is only for display: "1234" is shown as "001234", and a null value is shown
            // as "000000".
            TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");

            //Opakování cyklu 3 krát aby neprobíhal 
            //'nekoneèný' cyklus v pøípadì prázdného øetìzce.
            if (DPSmainserialnumber == "" || (DPSmainserialnumber == null) || (DPSmainserialnumber == "000000"))
            {
                // Counts retries: attempt goes 0→1→2 on the first two empty scans, and the third
                // empty scan closes the form.
                if (attempt < 2)
                {
                    attempt++;
                    goto LOOP;
                }
                else
                {
                    // The return after Close ensures Test never runs on an empty serial.
                    this.Close();
                    return;
                }
            }

            // True means the operator chose the next board, so the whole session restarts with a
            // new scan.
            if (Test()) goto LOOP;
        }

        /// <summary>
        /// Runs the checked steps in tree order; node indexes 0–10 must match the order of nodes
        /// built in the designer. Each step colours its node and unchecks it. Because ShowError
        /// unchecks every node, the first failure skips all later steps. CreateLabel, EndTest,
        /// power-off and the final dialog still run. It returns true only when the operator asks
        /// for another board.
        /// </summary>
        private bool Test()
        {
            treeView1.SelectedNode = null;
            foreach (TreeNode node in treeView1.Nodes)
            {
                // Every step is enabled again for each board, so the operator cannot deselect
                // steps before the run.
                node.Checked = true;
                node.BackColor = Color.Transparent;
            }
            // Each board starts with a clean error flag; ShowError acts only while this is false.
            error = false;

            // Kontrola zda deska je vhodná pro daný výrobek
            if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber))
            {
                // If the board is rejected, every node is unchecked, so no test step runs; the
                // protocol and log are still sent by EndTest.
                ShowError("DPS " + DPSmainserialnumber + " není vhodná pro tento výrobek!");
            }

            /// <summary> 
            /// TEST POWER!!!!
            /// </summary> 
            if (treeView1.Nodes[0].Checked)
            {
                // The dialog only pauses for wiring; the button choice is not read here.
                FormWhatDoNext form2 = new FormWhatDoNext("Připojte napájení, připojte COM3 \r\n síťový kabel do spodní zdířky, síťový kabel od UI do horní zdířky.", "Zapojeno", "", "", "", Color.LightGreen, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                form2.ShowDialog();
                // Powers both supply channels, judges the board's power draw on CH1 and waits for
                // the module to boot.
                MinPowerTest(treeView1.Nodes[0]);
            }
            /// <summary> 
            /// TEST ETH1 PORT !!!!
            /// </summary> 

            if (treeView1.Nodes[1].Checked)
            {
                // The SD card goes in this early because TestSD later looks for a file on the
                // module's drive B:.
                FormWhatDoNext form2 = new FormWhatDoNext("Vložte testovací SD kartu", "SD vložena", "", "", "", Color.LightGreen, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                form2.ShowDialog();
                // Finds the module IP through an external tool; the result goes into moduleip.
                TestETH(treeView1.Nodes[1],"1");
                Application.DoEvents();
            }
            /// <summary> 
            /// UPLOAD FILE !!!!
            /// </summary> 
            if (treeView1.Nodes[2].Checked)
            {
                UploadTestFiles(treeView1.Nodes[2]);
                Application.DoEvents();
                // The restart and IP switch happen only if every file was uploaded, since an
                // upload failure sets error through ShowError.
                if (!error)
                {
                    // CH1 is switched off and on; WaitResetModule then pings the address found by
                    // the finder tool, before moduleip is replaced below.
                    RestartModule();
                    WaitResetModule();

                    moduleip = findsetting.FindValueOf("HGP115IP");
                }
            }
            /// <summary> 
            /// TEST NVRAM1 !!!!
            /// </summary> 
            if (treeView1.Nodes[3].Checked)
            {
                // Creates tc, which the later telnet steps reuse; they reconnect only when tc
                // reports it is disconnected.
                OpenTelnet(moduleip, 23, "tel", "tel");
                TestNV(treeView1.Nodes[3],"1");
                Application.DoEvents();
            }
            /// <summary> 
            /// TEST NVRAM2 !!!!
            /// </summary> 
            if (treeView1.Nodes[4].Checked)
            {
                // Reuses the telnet session opened for NVRAM1.
                TestNV(treeView1.Nodes[4],"2");
                Application.DoEvents();
            }

            /// <summary> 
            /// TEST LED A+B!!!!
            /// </summary> 
            if (treeView1.Nodes[5].Checked)
            {
                TestLED(treeView1.Nodes[5]);
                Application.DoEvents();
            }

            
            /// <summary> 
            /// TEST RESET button!!!!
            /// </summary> 
            if (treeView1.Nodes[6].Checked)
            {
                TestButton(treeView1.Nodes[6]);
                Application.DoEvents();
            }


            /// <summary> 
            /// TEST RS485!!!!
            /// </summary> 
            if (treeView1.Nodes[7].Checked)
            {
                TestRS485(treeView1.Nodes[7]);
                Application.DoEvents();
            }



            /// <summary> 
            /// TEST SD KARTY
            /// </summary> 
            if (treeView1.Nodes[8].Checked)
            {
                TestSD(treeView1.Nodes[8]);
                Application.DoEvents();
            }


            /// <summary> 
            /// TEST ETH2 PORT !!!!
            /// </summary> 
            if (treeView1.Nodes[9].Checked)
            {
                // The MAC lookup, MAC registration and dummy firmware lookup depend on this node,
                // so after an earlier failure uploadedFWID and macaddress are not refreshed for
                // this board.
                TestETH2(treeView1.Nodes[9], "2");
                Application.DoEvents();
                FindmoduleMAC();
                EvidenceMAC();
                // Sets uploadedFWID, which CreateLabel reports to the server.
                FindDummyFWs(FormStart.moduleID);
            }


            //DELETE FILE!!!!
            /// <summary> 
            /// DELETE FILES
            /// </summary> 
            if (treeView1.Nodes[10].Checked)
            {
                // Removes the uploaded test files from drive A: through FTP.
                DeleteFiles(treeView1.Nodes[10]);
                Application.DoEvents();
            }

            // Does nothing when error is set, so only passing boards are reported as programmed.
            CreateLabel(FormStart.moduleID);

            // Sends the protocol and the log, with the error flag, for passing and failing boards
            // alike.
            EndTest();

            //Vypnutí napájení
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            // Both channels end up off, including CH2, which RestartModule never switches.
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            Thread.Sleep(100);
            
            // Shown for every board, pass or fail, before the continue prompt.
            FormWhatDoNext form = new FormWhatDoNext("Vyjměte SD kartu!", "OK", "", "", "", Color.LightGreen, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
            form.ShowDialog();
            // Both branches offer the same three buttons with different text: 1 returns true (next
            // board), 2 closes the form, and 3 returns false and leaves the results on screen.
            if (error)
            {
                form = new FormWhatDoNext("Špatné iPLC !!!\r\n Chcete pokračovat výrobou dalšího iPLC ? ", "Další iPLC", "Ukončit test", "Nechat zobrazený test", "", Color.LightGreen, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                form.ShowDialog();
                // vyvolá se nový test
                if (FormStart.returnvalue == 1) return true;
                // Close does not leave the method; execution falls through to the final return
                // false.
                if (FormStart.returnvalue == 2) this.Close();
                if (FormStart.returnvalue == 3) return false;
            }
            else
            {
                form = new FormWhatDoNext("iPLC bylo otestováno.\r\n Chcete pokračovat výrobou dalšího iPLC ? ", "Další iPLC", "Ukončit test", "Nechat zobrazený test", "", Color.LightGreen, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                form.ShowDialog();
                // vyvolá se nový test
                if (FormStart.returnvalue == 1) return true;
                if (FormStart.returnvalue == 2) this.Close();
                if (FormStart.returnvalue == 3) return false;

            }
            // Any other dialog result also ends the loop without a new board.
            return false;
        }

        /// <summary>
        /// Waits for the module to answer ping after a power cycle. It makes up to 31 pings (one
        /// before the loop, then 30 retries), with a 1 s sleep after each retry, so the wait is
        /// capped at roughly one minute. The "connected" message is written after the loop whether
        /// or not a reply arrived, and then 3 s more pass for the services to start.
        /// </summary>
        private void WaitResetModule()
        {
            string pingip = moduleip;

            Ping pingSender = new Ping();
            PingReply reply = null;
            int time = 0;
            reply = pingSender.Send(pingip, 1000);
            Writelog("Wait for connecting... " + pingip);
            // The non-short-circuit & evaluates both sides, but the result is the same as with &&.
            while (reply.Status != IPStatus.Success & time < 30)
            {
                time++;
                reply = pingSender.Send(pingip, 900);
                Thread.Sleep(1000);
            }
            Writelog("ETH connected (PING) " + pingip);
            pingSender.Dispose();
            // Extra settle time after the ping succeeds, before any FTP or telnet use.
            Thread.Sleep(3000);
        }

        /// <summary> 
        /// FIND MODULE IP
        /// </summary> 
        private void FindmoduleIP(TreeNode node)
        {

            // Runs the external finder tool named in the FindBECKIP setting and takes the
            // clipboard text it leaves as the module IP. The 5 s wait gives the booting module
            // time to appear on the network. Clipboard access works here because the call runs on
            // the UI thread.
            Thread.Sleep(5000);
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");
            string FindApp = findsetting.FindValueOf("FindBECKIP");
            string FindArguments = "";
            // The clipboard is cleared first so that old clipboard text is not read as the IP if
            // the tool writes nothing.
            Clipboard.Clear();

            Process process = new Process();
            process.StartInfo.FileName = FindApp;
            process.StartInfo.Arguments = FindArguments;
            // The tool runs in the directory held in FormStart.SAVEDATA[3].
            process.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            process.EnableRaisingEvents = true;
            process.Start();
            // Blocks the UI thread until the tool exits; only then is the clipboard read.
            process.WaitForExit();

            moduleip = Clipboard.GetText();
        }
        /// <summary>
        /// Same pattern as FindmoduleIP, with the FindBECKMAC tool; the clipboard is not cleared
        /// beforehand, so whatever text it holds after the tool exits becomes the MAC.
        /// </summary>
        private void FindmoduleMAC()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");
            string FindApp = findsetting.FindValueOf("FindBECKMAC");
            string FindArguments = "";

            Process process = new Process();
            process.StartInfo.FileName = FindApp;
            process.StartInfo.Arguments = FindArguments;
            process.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            process.EnableRaisingEvents = true;
            process.Start();
            process.WaitForExit();

            macaddress = Clipboard.GetText();
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC MAC address : " + macaddress + "\r\n");
        }



        /// <summary> 
        /// DELETE FILES IN PLC
        /// </summary> 
        private void DeleteFiles(TreeNode node)
        {
            bool errorbefore = error;
            try
            {
                // The filelist argument is not used for output; the method writes the field
                // itself.
                FTPGetFileList(filelist, "ftp", "ftp", "//A:"); //zjisti pouze jmena souboru v danem adresari
                // A listing failure leaves error true without calling ShowError, so no dialog or
                // label appears and the node stays uncoloured.
                if (error)
                {
                    Writelog("Získání seznamu souborů |ERROR|");
                    node.Checked = false;
                }
                else
                {
                    Writelog("Získání seznamu souborů |OK|");
                    // Every name from the listing is deleted; each failed delete is only logged,
                    // and the node still turns green.
                    foreach (string file in filelist)
                    {
                        FTPDeleteFile(file, "ftp", "ftp");
                    }

                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    error = false;
                }
            }
            catch { }
            // Example: errorbefore false and a failed listing gives true; errorbefore true and a
            // good listing stays true.
            error = errorbefore | error;
        }

        /// <summary> 
        /// UPLOAD FILES IN PLC
        /// </summary> 
        private void UploadTestFiles(TreeNode node)
        {
            // Integer division rounds the product id down to its thousand group: "2345" gives 2345
            // / 1000 * 1000 = 2000, and both numbers are used in the source folder path.
            // Convert.ToInt16 throws for ids above 32767.
            int IDModule = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
            string folder = "L:\\WORK-Elektro\\ISO\\VYROBKY\\" + IDModule + "\\PN" + FormStart.moduleID + "\\automat\\fwtest\\";
            // Every file in the folder is uploaded to drive A: of the module.
            string[] filesinfolder = Directory.GetFiles(folder);

            foreach (string filetoupload in filesinfolder)
            {

                // Each file gets up to three tries inside FTPUploadfile; the first file that still
                // fails stops the upload and fails the step.
                if (FTPUploadfile(filetoupload, "ftp", "ftp") == false)
                {
                    Writelog("Upload test files from " + folder + "|BAD|");
                    Writeprotocol("FILES", "Upload test files " + folder, "BAD");

                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Upload test files " + folder + "BAD");
                    return;
                }
            }
            Writelog("Upload test files from " + folder + "|OK|");
            Writeprotocol("FILES", "Upload test files from " + folder, "OK");

            node.BackColor = Color.LightGreen;
            node.Checked = false;

        }

        /// <summary> 
        /// UPLOAD FILE IN PLC
        /// </summary> 
        private bool FTPUploadfile(string filetoupload, string user, string password)
        {
            int attempt = 0;
        LOOP:
            try
            {
                error = false;

                FileInfo fileInf = new FileInfo(filetoupload);
                FtpWebRequest ftpClient = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + moduleip + "/A:/" + fileInf.Name));
                ftpClient.Credentials = new System.Net.NetworkCredential(user, password);
                ftpClient.KeepAlive = false;
                ftpClient.Timeout = 5000;
                ftpClient.Method = WebRequestMethods.Ftp.UploadFile;
                ftpClient.UseBinary = true;
                ftpClient.ContentLength = fileInf.Length;
                int buffLength = 2048;
                byte[] buff = new byte[buffLength];
                Thread.Sleep(200);
                FileStream fs = fileInf.OpenRead();
                Thread.Sleep(200);
                Stream stream = ftpClient.GetRequestStream();
                int contentLen = fs.Read(buff, 0, buffLength);

                // Read returns 0 only at end of file, which ends the copy.
                while (contentLen != 0)
                {
                    stream.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }
                stream.Close();
                fs.Close();
                TbLog.AppendText(DateTime.Now.ToString() + " Uploading file OK : " + filetoupload.ToString() + "\r\n");
                return true;
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " Uploading file ERROR : " + filetoupload.ToString() + "\r\n");
                // Trace: a failure with attempt 0 sets it to 1 and retries, a failure with 1 sets
                // it to 2 and retries, and a failure with 2 returns false.
                if (attempt < 2)
                {
                    attempt++;
                    goto LOOP;
                }
                else return false;
            }

        }


        /// <summary> 
        /// GET LIST OF FILE IN PLC
        /// </summary> 
        private void FTPGetFileList(string[] FTPFileList, string user, string password, string hdd)
        {
            FtpWebRequest request;
            try
            {
                request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + hdd));

                request.Credentials = new NetworkCredential(user, password);
                request.Timeout = 1000;
                request.KeepAlive = true;
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.UseBinary = true;
                request.UsePassive = true;

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // Empty entries are dropped: "a.txt\r\nb.txt\r\n" becomes ["a.txt", "b.txt"],
                    // and an empty listing gives an empty array, which still counts as success.
                    filelist = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string fil in filelist)
                    {
                        TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : " + fil + "\r\n");
                    }
                }
                error = false;
            }
            catch (Exception ex)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ex.ToString() + " File in iPLC : READING ERROR \r\n");
                error = true;
            }
            request = null;
        }


        /// <summary> 
        /// DELETE FILE IN PLC
        /// </summary> 
        private void FTPDeleteFile(string filename, string user, string password)
        {
            // Deletes one file from drive A:. Failures are only logged and do not change error.
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "/A:/" + filename));
                request.Credentials = new NetworkCredential(user, password);
                request.Method = WebRequestMethods.Ftp.DeleteFile;

                FtpWebResponse deleteFile = (FtpWebResponse)request.GetResponse();
                request = null;
                Writelog("Deleting file : ftp://" + moduleip + "/A:/" + filename + "|OK|");
            }
            catch (Exception ex)
            {
                Writelog("Deleting file: ftp://" + moduleip + "/A:/" + filename + " |ERROR|" + ex.Message);
            }
        }


        /// <summary> 
        /// Called when the Form is loaded
        /// </summary> 
        private void FormMain_Load(object sender, EventArgs e)
        {
            // The whole test session runs inside the Load handler on the UI thread, so
            // responsiveness depends on the Application.DoEvents calls in the logging helpers.
            Start();
        }

        /// <summary> 
        /// TEST POWER
        /// </summary> 
        private void MinPowerTest(TreeNode node)
        {
            //Napájení CH2 

            RIGOLDP832A.writeLine(":INST CH2");
            // CH2 and then CH1 are each set to 24 V with a 0.5 A limit and switched on, with 100
            // ms between SCPI commands.
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 0.5");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 24");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH2,ON");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH2,24V,0.5A,ON\r\n");

            RIGOLDP832A.writeLine(":INST CH1");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 0.5");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 24");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(100);

            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH1,24V,0.5A,ON\r\n");
            // 8 s for the board's draw to settle before CH1 power is measured.
            Thread.Sleep(8000);

            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");

            try
            {
                minpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
                // Both bounds are exclusive: 1.35 W passes, while exactly 1.0 W or 1.7 W fails.
                if (minpower > 1 && minpower < 1.7)
                {
                    Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (1.0W - 1.5W) ", "OK");
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W " + "\t\t|OK|\r\n");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                }
                else
                {
                    Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (1.0W - 1.5W) ", "BAD");
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W " + "\t\t|BAD|\r\n");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Power(24V DC):  " + minpower.ToString() + "W");
                }
            }
            catch
            {
                // Reached when the reply cannot be read or parsed; the node is neither coloured
                // nor unchecked here, but ShowError unchecks all nodes anyway.
                Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (2.0W - 4.1W) ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W " + "\t\t|BAD|\r\n");
                ShowError("Power(24V DC):  " + minpower.ToString() + "W");
            }
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC starting...\r\n");
            this.Refresh();
            // Another 8 s so the module can boot before the IP search.
            Thread.Sleep(8000);
        }



        /// <summary> 
        /// TEST PORT COM PC
        /// </summary> 
        private bool testcom(string com)
        {
            //komunikace PC -> iPLC
            if (test.IsOpen) test.Close();
            // Opens the configured COM port at 9600 baud, 8 data bits, no parity and 1 stop bit.
            // It logs any bytes already waiting as hex, sends one fixed 7-byte frame, waits and
            // closes. Every path returns false; TestRS485 ignores the result and judges the link
            // only by the module's telnet output.
            try
            {
                test.PortName = com;
                test.BaudRate = 9600;
                test.DataBits = 8;
                test.Parity = System.IO.Ports.Parity.None;
                test.StopBits = System.IO.Ports.StopBits.One;
                test.WriteBufferSize = 30000;
                test.ReadTimeout = 12000;
                test.Open();
                Writelog("Port " + com + " otevřen.");
            }
            catch (Exception ex)
            {
                // An open failure goes through ShowError, which fails the board and skips later
                // steps.
                ShowError("Nebylo možné port " + com + " otevřít" + ex.ToString());
                return false;
            }

            string respond = "";
            string bytes = "";
            string sb = "";

            // Drains bytes that arrived before the frame is sent, so they are logged and not
            // mistaken for later traffic.
            byte[] rdata = new byte[test.BytesToRead];
            test.Read(rdata, 0, test.BytesToRead);
            test.DiscardInBuffer();
            foreach (byte b in rdata)
            {
                char c = (char)b;
                respond += c;

                // Each byte is shown as two uppercase hex digits: 10 gives "a", which becomes
                // "0A".
                sb = System.Convert.ToString(b, 16);
                bytes = bytes + sb.ToUpper().PadLeft(2, '0') + " ";
            }
            Writelog("Port read existing " + bytes);

            byte[] wdata = { 0x01, 0x03, 0x02, 0x00, 0xD4, 0xB8, 0x1B };

            test.Write(wdata, 0, 7);
            Writelog("Port write " + BitConverter.ToString(wdata));

            // Gives the frame time to leave the port before Close.
            Thread.Sleep(250);

            try
            {
                test.Close();
                return false;
            }
            catch (Exception ex)
            {
                ShowError("Nebylo možné port " + com + " zavřít" + ex.ToString());
                return false;
            }
        }

        /// <summary> 
        /// MODULE RESTART
        /// </summary> 
        private void RestartModule()
        {
            // Power-cycles only CH1, with 5 s off, and returns right away; callers wait with
            // WaitResetModule.
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF" + "\r\n");
            Thread.Sleep(5000);

            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON" + "\r\n");

        }


        /// <summary> 
        /// END OG FUNCTION TEST
        /// </summary> 
        private void EndTest()
        {
            // The protocol and the full log are sent separately, both tagged with the board serial
            // and the final error state.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
        }


        /// <summary> 
        /// CREATE and TEST LABLE
        /// </summary> 
        private void CreateLabel(string idvyrobku)
        {
            // Only for passing boards: it reports the board serial, order item, fixture, user and
            // dummy firmware id to the server. It accepts only the first reply line "OK;<serial>",
            // for example "OK;1234" for serial "1234". It may then print a pass label.
            if (!error)
            {
                Writelog("Uploaded FW iD : " + uploadedFWID);
                // Splitting on both "\n" and "\r\n" handles either line ending; the first element
                // is the status line.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky="+ FormStart.polozkaobjednavkyID + "&id_adresace=&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (uploadedFWID ?? "").TrimEnd(';'), "").Split(new[] { "\n", "\r\n" }, StringSplitOptions.None);

                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                    if (printlabel)
                    {
                        FormWhatDoNext form3 = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        form3.ShowDialog();
                        // Button 1 ("Netisknout") turns the prompt off for later boards, button 3
                        // prints, and any other close also turns the prompt off.
                        switch (FormStart.returnvalue)
                        {
                            // NETISKNOUT
                            case 1:
                                this.printlabel = false;
                                break;
                            // VYTISKNOUT
                            case 3:
                                // Pošle do datamatrixu žádost o vytištìní štítku na tiskárnì zvolené ve výrobku a hdd nastavení.
                                string mode = "PN:" + FormStart.moduleID;
                                string Status = "Otestováno";
                                string Firmware = "MainDPS:" + DPSmainserialnumber;
                                string Operator = FormStart.uzivatelJmeno;
                                string DATE = DateTime.Now.ToString();
                                // The label code is the last six characters of the MAC: a
                                // 12-character MAC gives characters 6–11.
                                string QRCODE = macaddress.Substring(macaddress.Length - 6, 6);
                                string LEVELmark = "MAC " + macaddress;
                                string LEVEL = "TESTED";
                                string pocet = "1";

                                string OutputPrinter = FormStart.printerNAME;
                                PrintLabelviamng label = new PrintLabelviamng();
                                label.Print(mode, Status, Firmware, Operator, DATE, QRCODE, LEVELmark, LEVEL, pocet, OutputPrinter);
                                this.printlabel = true;
                                break;
                            default:
                                this.printlabel = false;
                                break;
                        }
                    }
                }
                else
                {
                    // A rejected reply is shown and written to the protocol but does not set
                    // error, so EndTest still reports the board as passing.
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
                }
            }
        }
        private bool Vhodnadeska(string idvyrobku, string DPSserial)
        {
            //Return True/False
            try
            {
                datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new[] { "\n", "\r\n" }, StringSplitOptions.None);
                datafromserver[0] = "";

                string[] datafromserver2 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new[] { "\n", "\r\n" }, StringSplitOptions.None);
                datafromserver2[0] = "";

                string[] datafromserver3 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSserial + "", "").Split(new[] { "\n", "\r\n" }, StringSplitOptions.None);
                datafromserver3[0] = "";

                foreach (string row in datafromserver)
                {
                    if (!(row == ""))
                    {
                        if (row.Split(';')[0] == datafromserver3[1].Split(';')[1]) return true;
                    }
                }

                // Runs only when no match was found and just shows a message; the result is still
                // false.
                foreach (string row in datafromserver)
                {
                    if (!(row == ""))
                    {
                        if (row.Split(';')[1] == datafromserver2[1].Split(';')[6])
                        {
                            MessageBox.Show("Musí být použita deska: " + datafromserver2[1].Split(';')[6]);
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
        /// Opens a clicked PictureBox's ImageLocation with its default program; senders that are
        /// not PictureBoxes are ignored.
        /// </summary>
        void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pic = sender as PictureBox;
            if (pic != null)
            {
                Process.Start(pic.ImageLocation);
            }
        }

        /// <summary>
        /// Starts a fresh session: it empties the log and replaces the protocol text with a header
        /// naming the fixture and the tester.
        /// </summary>
        private void createprotokol()
        {
            TbLog.Clear();
            TbLog.Refresh();
            TbProtokol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
            TbProtokol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");
        }

        /// <summary>
        /// Every log line is timestamped, and DoEvents lets the form repaint and handle clicks
        /// while the test blocks the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters so the |status| column lines up in the
        /// fixed-width protocol box. Example: "SD: SD card test" has 16 characters, so 54 spaces
        /// are added. Text of 70 characters or more gets no padding.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string czs = fce + ": " + message;
            int doplnit = 70 - czs.Length;
            string czsfull = czs;
            for (int i = 0; i < doplnit; i++)
            {
                czsfull = czsfull + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + czsfull + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Connects to the supply on fixed port 5555 and checks its identity reply for the expected
        /// model string. On a match it presets CH1 to 24 V with a 1 A limit. A mismatch is only
        /// reported, and the session goes on.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A")) //"RIGOL TECHNOLOGIES,DP832A,DP8B115700058,00.01.07"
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
        /// Handles the first failure of a board only: it offers an error label, logs the message,
        /// unchecks every node so Test skips the remaining steps, and sets error. While error is
        /// already true, later calls do nothing, so later failures are not logged by it.
        /// </summary>
        private void ShowError(string chyba)// vypis chyby
        {
            if (!error)
            {
                //Tisk štítku 
                FormWhatDoNext form = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                form.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    // Button 1 here is "Vytisknout", the reverse of the pass-label dialog's button
                    // order.
                    case 1:
                        // Padding to 130 characters makes both Substring calls safe: characters
                        // 0–59 go in one label field and 60–129 in the next. Longer messages are
                        // cut after 130 characters.
                        chyba = chyba.PadRight(130, ' ');

                        string mode = "ERROR: ";
                        string Status = (chyba.Substring(0, 60));
                        string Firmware = (chyba.Substring(60, 70));
                        string Operator = FormStart.uzivatelJmeno;
                        string DATE = System.DateTime.Now.ToString();
                        // Error labels carry the board serial, since a failed board may have no
                        // MAC yet.
                        string QRCODE = DPSmainserialnumber;
                        string LEVELmark = DPSmainserialnumber;
                        string LEVEL = "ERROR";
                        string pocet = "1";

                        string OutputPrinter = FormStart.printerNAME;
                        PrintLabelviamng label = new PrintLabelviamng();
                        label.Print(mode, Status, Firmware, Operator, DATE, QRCODE, LEVELmark, LEVEL, pocet, OutputPrinter);
                        break;
                    case 3:
                        break;
                    default:
                        break;
                }
                Writelog(" ERROR: " + chyba);
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                this.error = true;
            }
        }

        /// <summary>
        /// Registers the MAC for the board in two server calls: the first removes every MAC already
        /// paired with this serial, and the second pairs the current one. The order makes sure a
        /// retested board ends up with only the latest MAC. Only a first reply line containing "OK"
        /// counts as success.
        /// </summary>
        private void EvidenceMAC()
        {
            //promazat_mac_adresy
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\n", "\r\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u MainDPS " + DPSmainserialnumber);

            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_dps_mac&vyrobni_cislo_dps=" + DPSmainserialnumber + "&mac_adresa=" + macaddress, "").Split(new[] { "\n", "\r\n" }, StringSplitOptions.None);
            if (datafromserver[0].Contains("OK") && (datafromserver[0] != null))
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
        /// Replaces tc with a new telnet connection and logs in with a 5 s timeout. It succeeds
        /// when the login text contains "logged in". On failure it calls ShowError. Callers ignore
        /// the returned bool.
        /// </summary>
        private bool OpenTelnet(string IP, int Port, string user, string password)
        {
            Writelog("TELNET: connecting...");
            tc = new MinimalisticTelnet.TelnetConnection(IP, Port);
            string loginString = tc.Login(user, password, 5000);
            Writelog("TELNET: " + loginString);

            var trimmedtext = loginString.TrimEnd();


            if (loginString.Contains("logged in"))
            {
                Writelog(tc.Read() + "TELNET: logged in TELNET");
                return true;
            }
            else
            {
                Writelog(tc.Read() + "TELNET: connection ERROR!");
                ShowError("TELNET: connection ERROR!");
                return false;
            }


        }

        /// <summary>
        /// Sends one command line over the current tc and logs it.
        /// </summary>
        private void Writetelnet(string message)
        {
            tc.WriteLine(message);
            Writelog("TELNET WRITE: " + message);
        }

        /// <summary>
        /// Each read waits 1 s and then takes whatever output is buffered, so the callers' Contains
        /// checks see only what arrived by then. CR and LF become spaces, so text split across
        /// lines is still found: "DI5 1\r\n" becomes "DI5 1  ".
        /// </summary>
        private string Readtelnet()
        {
            Thread.Sleep(1000);
            string read2 = tc.Read().Replace('\r', ' ').Replace('\n', ' ');
            Writelog("TELNET READ: " + read2);
            return read2;
        }


        /// <summary>
        /// Turns the module outputs on with DO_ON.bat, lets the operator judge LED A and LED B,
        /// then turns them off with DO_OFF.bat. Answers 1–4 mean: both lit, neither lit, A dark, B
        /// dark. Any other close leaves the node uncoloured without an error.
        /// </summary>
        private void TestLED(TreeNode node)
        {
            if (!tc.IsConnected) OpenTelnet(moduleip, 23, "tel", "tel");

            Writetelnet("DO_ON.bat");
            Readtelnet();

            FormWhatDoNext form = new FormWhatDoNext("Zkontrolujte že svítí LED A a LED B ", "OK", "Nesvítí A+B", "Nesvítí A", "Nesvítí B", Color.LightGreen, Color.Salmon, Color.Salmon, Color.Salmon, Color.Yellow, "");
            form.ShowDialog();

            if (FormStart.returnvalue == 1)
            {
                Writeprotocol("LED A", "Test LED A", "OK");
                Writeprotocol("LED B", "Test LED B", "OK");
                Writelog("Test LED A OK");
                Writelog("Test LED B OK");
                node.BackColor = Color.LightGreen;
            }
            if (FormStart.returnvalue == 2)
            {
                Writeprotocol("LED A", "Test LED A", "ERROR");
                Writeprotocol("LED B", "Test LED B", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Test LED A+B ERROR!");
            }
            if (FormStart.returnvalue == 3)
            {
                Writeprotocol("LED A", "Test LED A", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Test LED A ERROR!");
            }
            if (FormStart.returnvalue == 4)
            {
                Writeprotocol("LED B", "Test LED B", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Test LED B ERROR!");
            }
            Writetelnet("DO_OFF.bat");
            Readtelnet();
            node.Checked = false;
        }

        /// <summary>
        /// Runs NV&lt;n&gt;.bat on the module, where ramnumber "1" gives NV1.bat. The 2 s sleep
        /// plus the 1 s inside Readtelnet give the script time to finish. The test passes only if
        /// its output contains "OK".
        /// </summary>
        private void TestNV(TreeNode node, string ramnumber)
        {
            if (!tc.IsConnected) OpenTelnet(moduleip, 23, "tel", "tel");

            Writetelnet("NV" + ramnumber + ".bat");
            Thread.Sleep(2000);
            if (Readtelnet().Contains("OK"))
            {
                Writeprotocol("NVRAM" + ramnumber, "NVRAM" + ramnumber + " TEST", "OK");
                Writelog("NVRAM" + ramnumber + " TEST OK!");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writeprotocol("NVRAM" + ramnumber, "NVRAM" + ramnumber + " TEST", "ERROR");
                ShowError("NVRAM" + ramnumber + " TEST ERROR!");
                node.BackColor = Color.Red;
            }
            node.Checked = false;

        }


        /// <summary>
        /// Reads the inputs with DI.bat. If DI5 already reads 1 before any press, the button fails
        /// at once, but the interactive part still runs. Then it waits until DI5 reads 1 or the
        /// operator presses "Nefunguje", and in both cases it ends with Telnetkillapp to stop the
        /// script running on the module.
        /// </summary>
        private void TestButton(TreeNode node)
        {
            if (!tc.IsConnected) OpenTelnet(moduleip, 23, "tel", "tel");

            Writetelnet("DI.bat");
            if (Readtelnet().Contains("DI5 1"))
            {
                Writeprotocol("BUTTON", "Reset button TEST", "ERROR");
                ShowError("Test RESET button ERROR!");
                node.BackColor = Color.Red;
                node.Checked = false;
            }

            FormWhatDoNext form = new FormWhatDoNext("Proveďte test tlačítka:\r\n Stlačit => Povolit", "Nefunguje", "", "", "", Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
            // Clears the shared result so that an answer left from an earlier dialog cannot end
            // the wait at once.
            FormStart.returnvalue = 0;
            // Show rather than ShowDialog keeps this loop running. The DoEvents inside Writelog
            // (called by Readtelnet) lets the form's button click set returnvalue.
            form.Show();
            // There is no timeout: each pass takes at least 1 s, and the loop ends only on "DI5 1"
            // or on the operator's button.
            while (!Readtelnet().Contains("DI5 1"))
            {
                if (FormStart.returnvalue == 1)
                {
                    Writeprotocol("BUTTON", "Reset button TEST", "ERROR");
                    ShowError("Test RESET button ERROR!");
                    goto ENDTEST;
                }

            }
            Writeprotocol("BUTTON", "Reset button TEST", "OK");
            Writelog("Test RESET button OK!");
            node.BackColor = Color.LightGreen;
            form.Close();
        ENDTEST:
            Telnetkillapp();
            node.Checked = false;
            Thread.Sleep(2000);
            // Two delayed reads drain the output the module prints after the kill.
            Readtelnet();
            Thread.Sleep(2000);
            Readtelnet();
        }

        /// <summary>
        /// Lists drive B: (the SD card) over FTP and passes if any name contains
        /// "test_SD_card.txt". It keeps the incoming error the same way DeleteFiles does. A listing
        /// failure or exception leaves error set without calling ShowError, so no dialog or label
        /// appears.
        /// </summary>
        private void TestSD(TreeNode node)
        {
            bool errorbefore = error;
            try
            {
                FTPGetFileList(filelist, "ftp", "ftp", "//B:"); //zjisti pouze jmena souboru v danem adresari
                if (error)
                {
                    Writelog("Získání seznamu souborů z SD |ERROR|");
                    node.Checked = false;
                }
                else
                {
                    Writelog("Získání seznamu souborů z SD |OK|");
                    foreach (string file in filelist)
                    {
                        Writelog("SD FILE: " + file);
                        if (file.Contains("test_SD_card.txt"))
                        {
                            node.Checked = false;
                            node.BackColor = Color.LightGreen;
                            error = false;
                            Writeprotocol("SD", "SD card test", "OK");
                            Writelog("Test SD karty OK");
                            // The jump skips the failure lines once the file is found.
                            goto END;
                        }
                    }
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    Writeprotocol("SD", "SD card test", "ERROR");
                    ShowError("Test SD carty ERROR!");
                END:
                    ;
                }
            }
            catch
            {
                node.Checked = false;
                node.BackColor = Color.Red;
                error = true;
            }
            error = errorbefore | error;
        }

        /// <summary>
        /// Sets the module clock from the PC time plus 3 s, power-cycles the module, reconnects,
        /// and checks that the clock kept running. It passes when the read-back text contains the
        /// PC date as day.month.year without zero padding and the time as "HH:mm:". It retries
        /// once.
        /// </summary>
        private void TestRTC(TreeNode node)
        {
            int attempt = 0;
            if (!tc.IsConnected) OpenTelnet(moduleip, 23, "tel", "tel");

            Writetelnet("test_RTC 1");
            Readtelnet();

            string datetext = "date " + DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year;
            // Only the seconds get the 3 s offset, and the hour is not padded: 9:07:12 on the PC
            // is sent as "time 9:07:15".
            string timetext = "time " + DateTime.Now.Hour + ":" + DateTime.Now.Minute.ToString().PadLeft(2, '0') + ":" + (DateTime.Now.Second + 3).ToString().PadLeft(2, '0');
            Writetelnet(datetext);
            Readtelnet();
            Writetelnet("date setRTC");
            Readtelnet();
            Writetelnet(timetext);
            Readtelnet();
            Writetelnet("time setRTC");
            Readtelnet();
            Writetelnet("test_RTC 2");
            Readtelnet();

            // The power cycle is the point of the test: the clock must survive CH1 being off for 5
            // s.
            RestartModule();
            WaitResetModule();
            OpenTelnet(moduleip, 23, "tel", "tel");

            string readtext;
        TESTRTC:
            Writetelnet("test_RTC 1");
            readtext = Readtelnet();

            datetext = DateTime.Now.Day + "." + DateTime.Now.Month + "." + DateTime.Now.Year;
            // The check ignores seconds, so it passes only if the read-back and the PC clock show
            // the same minute; at 9:07:xx it looks for "09:07:".
            timetext = DateTime.Now.Hour.ToString().PadLeft(2, '0') + ":" + DateTime.Now.Minute.ToString().PadLeft(2, '0') + ":";


            Writelog("Cas vycteny: " + readtext);
            Writelog("datum pc: " + datetext);
            Writelog("cas pc: " + timetext);



            if (readtext.Contains(timetext) && readtext.Contains(datetext))
            {
                Writeprotocol("RTC", "RTC set test", "OK");
                Writelog("SET and TEST RTC OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                // One retry: the first mismatch sets attempt to 1 and reads again, and a second
                // mismatch fails.
                if (attempt < 1)
                {
                    attempt++;
                    goto TESTRTC;
                }
                Writeprotocol("RTC", "RTC set test", "ERROR");
                ShowError("SET and TEST RTC ERROR");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }


        /// <summary>
        /// Starts RS485.bat on the module and waits 5 s before and 5 s after reading, so the script
        /// is ready. The PC then sends its frame from the port named in par_com3. The module
        /// script's own output must contain "OK" for a pass. Telnetkillapp then stops the script.
        /// </summary>
        private void TestRS485(TreeNode node)
        {
            if (!tc.IsConnected) OpenTelnet(moduleip, 23, "tel", "tel");

            Writetelnet("RS485.bat");
            Thread.Sleep(5000);
            Readtelnet();
            Thread.Sleep(5000);

            testcom(findsetting.FindValueOf("par_com3"));

            string telnetresponse = Readtelnet();
            Writelog("Telnet response: " + telnetresponse);

            if (telnetresponse.Contains("OK"))
            {
                Writeprotocol("RS485", "RS485 communication test", "OK");
                Writelog("SET and TEST RS485 OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writeprotocol("RS485", "RS485 communication test", "ERROR");
                ShowError("SET and TEST RS485 ERROR");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
            Telnetkillapp();

        }

        /// <summary>
        /// Records a pass as soon as FindmoduleIP returns; this step does not check the IP text it
        /// found.
        /// </summary>
        private void TestETH(TreeNode node, string ethnumber)
        {
            FindmoduleIP(node);
            Writelog("Ethernet " + ethnumber + " test  OK");
            Writeprotocol("ETH" + ethnumber, "Ethernet " + ethnumber + " test ", "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
        }

        /// <summary>
        /// Runs test_ping on the module over telnet, which needs moduleip to already point at the
        /// module; a pass requires "OK" in the output.
        /// </summary>
        private void TestETH2(TreeNode node, string ethnumber)
        {
            if (!tc.IsConnected) OpenTelnet(moduleip, 23, "tel", "tel");

            Writetelnet("test_ping");
            Thread.Sleep(2000);
            if (Readtelnet().Contains("OK"))
            {
                Writeprotocol("ETH2", "test_ping", "OK");
                Writelog("ETH2 TEST OK!");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writeprotocol("ETH2", "test_ping", "ERROR");
                ShowError("ETH2 TEST ERROR!");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }

        /// <summary>
        /// Stops the program the scripts start on the module. It sends "kill DOS1" each second
        /// until a read contains "Killing DOS1", then reads until the output is empty, so nothing
        /// left over reaches the next step's check. The first read happens before any kill command,
        /// and neither loop has a limit.
        /// </summary>
        private void Telnetkillapp()
        {
            while (!Readtelnet().Contains("Killing DOS1"))
            {
                Writetelnet("kill DOS1");
                Writelog("Telnet killing dos...");
                Thread.Sleep(1000);
            }
            while (Readtelnet() != "")
            {
                Writelog("Telnet cleaning read...");
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Handler for FormClosed, which the designer registers under this name.
        /// </summary>
        private void FormE1_CTI115_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }
        /// <summary>
        /// Reads the product's firmware list and, among the rows whose fifth field is "U99", uses
        /// the last one's first field as uploadedFWID. It needs at least two reply lines, since the
        /// first is a header that gets blanked. With fewer, it calls ShowError and returns false.
        /// </summary>
        private bool FindDummyFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\n", "\r\n" }, StringSplitOptions.None);
            if (datafromserver.Length>1)
            {
                datafromserver[0] = "";
                int i = 0;
                // Allocates one row per data line, with four columns, in the static FormStart.FW;
                // no cells are filled here.
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string row in datafromserver)
                {
                    if (!(row == ""))
                    {
                        rozdelenaradka = row.Split(';');
                        if (rozdelenaradka[4] == "U99")
                        {

                            uploadedFWID = rozdelenaradka[0] + ";";
                            // i counts the non-empty rows seen so far, so it is the row's position
                            // among data rows; " / " in the third field is shown as a backslash.
                            Writelog("Nalezený dummy FW #" + i + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        }
                        i++;
                    }
                }
                return true;
            }
            else
            {
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }

        private delegate void BarCodeEnd();

    }
}
