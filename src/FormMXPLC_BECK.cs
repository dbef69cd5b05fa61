/*
 * Runs a production test on a PLC module using a serial-controlled power source and the module's
 * FTP server. A button click arms a one-shot timer whose tick calls Start on the UI thread, which
 * powers the module, checks its current draw, finds its IP and MAC through an external program
 * that leaves its result on the clipboard, and then clears and reloads the module's A: drive twice
 * from two local folders with power cycles in between. The helpers share the moduleip, filelist,
 * macaddress and error fields; each step reads moduleip and most of them overwrite error, so Start
 * checks error right after the step whose outcome it needs. Every path ends at the EndTest label,
 * which switches the output off and closes the serial port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.IO;

using WinSCP;

namespace AutoTester3
{
    public partial class FormMXPLC_BECK : Form
    {
        /// <summary>
        /// Settings lookup; Start reads the "iPLCIP" key from it before the second FTP pass.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Modbus connection owned by this form and closed when the form closes.
        /// </summary>
        private Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Filled by FTPGetFileList, not by its parameter; Start loops over this field after each
        /// listing, so it must be listed before any delete loop runs.
        /// </summary>
        string[] filelist = null;
        /// <summary>
        /// Address of the module used to build every FTP URI; set by FindmoduleIP or from settings.
        /// </summary>
        string moduleip = "";
        string oldmoduleip = "";
        string macaddress = "";
        /// <summary>
        /// Last measured power in watts; it is not reset per run, so a failed reading logs the
        /// previous run's value, or 0 on the first run.
        /// </summary>
        double minpower = 0;
        /// <summary>
        /// Shared outcome flag: the FTP list, upload and power steps overwrite it, and the EndTest
        /// block uses it to choose the final message.
        /// </summary>
        bool error = false;

        public FormMXPLC_BECK()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the whole test sequence synchronously and every exit path, including operator
        /// cancel and FTP failure, jumps to EndTest.
        /// </summary>
        private void Start()
        {
            // Resets state left by the previous run so one failed run does not fail the next.
            treeView1.SelectedNode = null;
            error = false;
            DialogResult result1 = MessageBox.Show("Připojte síť a zdroj Rigol DP832A na výstup 1!", "Připojte síť a napájení!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // Opens the serial port that every later power command writes to, so it must run
            // before MinPowerTest.
            StartTest();
            MinPowerTest();
            if (error)
            {
                goto EndTest;
            }
            FindmoduleIP();
            oldmoduleip = moduleip;
            // Tries the first credential pair; on failure the module is handled with the second
            // pair, then power-cycled and searched for again.
            this.FTPGetFileList(filelist, "ftp", "ftp");
            if (error)
            {
                this.FTPGetFileList(filelist, "000FB0", "<FTP_PASSWORD>");
                if (error)
                {
                    goto EndTest;
                }
                foreach (string filename in filelist)
                {
                    FTPDeleteFile(filename, "000FB0", "<FTP_PASSWORD>");
                }
                // Power-cycles channel 1: 5 s off, then 8 s on before the module is searched for
                // again.
                FormStart.CalibratorPort.Write(":OUTP CH1,OFF\r\n");
                Thread.Sleep(100);
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
                Thread.Sleep(5000);
                FormStart.CalibratorPort.Write(":OUTP CH1,ON\r\n");
                Thread.Sleep(100);
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON\r\n");
                Thread.Sleep(8000);
                FindmoduleIP();
            }
            else
            {
                foreach (string filename in filelist)
                {
                    FTPDeleteFile(filename, "ftp", "ftp");
                }
            }
            // Uploads use the first credential pair in both branches, after the old files were
            // deleted.
            string[] FirmwareFiles;
            // Obtain the file names in the specified directory
            FirmwareFiles = Directory.GetFiles(@"L:\WORK-Elektro\GALSAVEL\programovani\iPLC\power_beck\maxiPLC");
            foreach (string file in FirmwareFiles)
            {
                FTPUploadfile(file, "ftp", "ftp");
            }
            // After the upload loop, error holds the answer to the last failed upload's prompt;
            // successful uploads leave the value from the listing step unchanged.
            if (error)
            {
                goto EndTest;
            }
            else
            {
                // Counts down 30 s, one log line per second, so the module can restart with the
                // new files.
                for (int i = 30; i > 0; i--)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Waiting for reset..." + i.ToString() + " s\r\n");
                    Thread.Sleep(1000);
                }
                result1 = MessageBox.Show("Nastavte:\r\n- Nastavte datum a čas \r\nZkontrolujte:\r\n- Kontrola LED POWER, CONTROL, RUN IO \r\n- Kontrola pípáku\r\n- Otestujte komunikaci na RS485 a RS232 připojením modulu na adrese 1\r\n- Kontrola LED RX, TX\r\n - Kontrola zapnutí všech relé ", "Výrobní test", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                if (result1 == DialogResult.Cancel)
                {
                    error = true;
                    goto EndTest;
                }
                else
                {
                    // Power-cycles the module again so the operator can then check the date and
                    // time after a restart.
                    FormStart.CalibratorPort.Write(":OUTP CH1,OFF\r\n");
                    Thread.Sleep(100);
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
                    Thread.Sleep(5000);
                    FormStart.CalibratorPort.Write(":OUTP CH1,ON\r\n");
                    Thread.Sleep(100);
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON\r\n");
                    Thread.Sleep(8000);
                    result1 = MessageBox.Show("Zkontrolujte nastavení data a času.", "Kontrola", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    FindmoduleMAC();
                    // From here on the address comes from settings rather than from discovery, and
                    // the second credential pair is used for listing, deleting and uploading.
                    moduleip = findsetting.FindValueOf("iPLCIP");
                    FTPGetFileList(filelist, "000FB0", "<FTP_PASSWORD>");
                    foreach (string filename in filelist)
                    {
                        FTPDeleteFile(filename, "000FB0", "<FTP_PASSWORD>");
                    }
                    // Obtain the file names in the specified directory
                    FirmwareFiles = Directory.GetFiles(@"L:\WORK-Elektro\GALSAVEL\programovani\iPLC\power_beck\_clean_project_maxi_PLC");
                    foreach (string file in FirmwareFiles)
                    {
                        FTPUploadfile(file, "000FB0", "<FTP_PASSWORD>");
                    }
                    // Shorter 2 s off time here, then 8 s on before the final display check.
                    FormStart.CalibratorPort.Write(":OUTP CH1,OFF\r\n");
                    Thread.Sleep(100);
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
                    Thread.Sleep(2000);
                    FormStart.CalibratorPort.Write(":OUTP CH1,ON\r\n");
                    Thread.Sleep(100);
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON\r\n");
                    Thread.Sleep(8000);
                    // Keeps only the characters after the first eight of the MAC text for the
                    // board label; text shorter than eight characters makes Remove throw.
                    result1 = MessageBox.Show("Zkontrolujte na displeji: MENU DEFINITION MISSING \r\n- označte desku: " + macaddress.Remove(0, 8), "Výrobní test", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

            }
        // Common exit: output off and the local command are sent before the port is closed, so
        // StartTest must reopen the port on the next run.
        EndTest:
            FormStart.CalibratorPort.Write(":OUTP CH1,OFF\r\n");
            FormStart.CalibratorPort.Write(":SYST:LOC\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            Thread.Sleep(2000);
            if (FormStart.CalibratorPort.IsOpen)
            {
                FormStart.CalibratorPort.Close();
            }
            if (error)
            {
                result1 = MessageBox.Show("Špatné iPLC !!!!!!!!", "Výrobní test", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                TbLog.Text = DateTime.Now.ToString() + ": Waiting for button START...  \r\n";
            }
            else
                TbLog.Text = DateTime.Now.ToString() + ": Waiting for button START...  \r\n";
        }

        /// <summary>
        /// Runs the program named in SAVEDATA[1] with the quoted SAVEDATA[3] as argument and
        /// working directory, waits for it to exit, and takes the IP as whatever text is then on
        /// the clipboard.
        /// </summary>
        private void FindmoduleIP()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");
            string SAVEWORKINGDIR = FormStart.SAVEDATA[1];
            string COMMAND = "\"" + FormStart.SAVEDATA[3] + "\"";
            Process ExtProcess = new Process();
            ExtProcess.StartInfo.FileName = SAVEWORKINGDIR;
            ExtProcess.StartInfo.Arguments = COMMAND;
            ExtProcess.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            ExtProcess.EnableRaisingEvents = true;
            ExtProcess.Start();
            ExtProcess.WaitForExit();
            // Clipboard access needs the UI (STA) thread, which holds here because Start runs from
            // the timer tick.
            moduleip = Clipboard.GetText();
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC founded on : " + moduleip + "\r\n");
        }

        /// <summary>
        /// Same clipboard handoff as FindmoduleIP, but the executable and argument are both
        /// SAVEDATA[3], and the text is kept as the MAC address.
        /// </summary>
        private void FindmoduleMAC()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC finding...\r\n");
            string SAVEWORKINGDIR = FormStart.SAVEDATA[3];
            string COMMAND = "\"" + FormStart.SAVEDATA[3] + "\"";
            Process ExtProcess = new Process();
            ExtProcess.StartInfo.FileName = SAVEWORKINGDIR;
            ExtProcess.StartInfo.Arguments = COMMAND;
            ExtProcess.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            ExtProcess.EnableRaisingEvents = true;
            ExtProcess.Start();
            ExtProcess.WaitForExit();
            macaddress = Clipboard.GetText();
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC MAC address : " + macaddress + "\r\n");
        }
        
        /// <summary>
        /// Streams one local file to the A: drive under its file name; on any exception the
        /// operator is asked whether to go on, and the answer sets error.
        /// </summary>
        private void FTPUploadfile(string filetoupload, string user, string password)
        {
            try
            {
                FtpWebRequest ftpWebRequest;
                // The URL of the remote server and file name
                FileInfo file_info = new FileInfo(filetoupload);
                ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "/A:/" + file_info.Name));
                /* Log in to the FTP Server with the User Name and Password Provided */
                ftpWebRequest.Credentials = new NetworkCredential(user, password);
                /* When in doubt, use these options */
                ftpWebRequest.KeepAlive = false;
                // One-second timeout on the request; a slow module ends in the catch block.
                ftpWebRequest.Timeout = 1000;
                /* Specify the Type of FTP Request */
                ftpWebRequest.Method = WebRequestMethods.Ftp.UploadFile;
                /* When in doubt, use these options */
                ftpWebRequest.UseBinary = true;
                // Announces the exact byte count before streaming, taken from the local file size.
                ftpWebRequest.ContentLength = file_info.Length;
                // Buffer size
                int buffLength = 2048;
                byte[] buff = new byte[buffLength];
                // These two 2 s pauses add at least 4 s to every uploaded file.
                Thread.Sleep(2000);
                // Opens a file to read
                FileStream fileStream = file_info.OpenRead();
                Thread.Sleep(2000);
                //  Stream to which the file to be upload is written
                Stream stream = ftpWebRequest.GetRequestStream();
                // Read from the file stream 2kb at a time
                int contentLen = fileStream.Read(buff, 0, buffLength);
                // Till Stream content ends
                while (contentLen != 0)
                {
                    // Write Content from the file stream to the FTP Upload Stream
                    stream.Write(buff, 0, contentLen);
                    // Copies in 2048-byte chunks until Read returns 0 at end of file.
                    contentLen = fileStream.Read(buff, 0, buffLength);
                }
                /* Resource Cleanup */
                stream.Close();
                fileStream.Close();
                this.TbLog.AppendText(DateTime.Now.ToString() + "Uploading file OK : " + filetoupload.ToString() + "\r\n");
            }
            catch
            {
                // "Yes" clears error so the run goes on; "No" sets it and Start ends at its next
                // error check.
                this.TbLog.AppendText(DateTime.Now.ToString() + "Uploading file ERROR : " + filetoupload.ToString() + "\r\n");
                DialogResult result1 = MessageBox.Show("Nebylo možné nahrát soubor! Chcete pokračovat v testu?", "Nahrávání souboru", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                if (result1 == DialogResult.Yes)
                {
                    error = false;
                }
                else
                    error = true;
            }
         }

        /// <summary>
        /// Lists the A: drive into the filelist field and ignores its first parameter; sets error
        /// to false on success and true on any exception.
        /// </summary>
        private void FTPGetFileList(string[] FTPFileList, string user, string password)
        {
            FtpWebRequest request;
            try
            {
                // The URL of the remote server
                request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "//A:"));
                request.Credentials = new NetworkCredential(user, password);
                request.Timeout = 1000;
                request.KeepAlive = true;
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.UseBinary = true;
                request.UsePassive = true;
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    // Splits the listing on CRLF with empty entries removed, so an empty drive
                    // gives an empty array and the delete loops do nothing.
                    filelist = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string files in filelist)
                    {
                        TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : " + files + "\r\n");
                    }
                }
                error = false;
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : READING ERROR" + "\r\n");
                error = true;
            }
            request = null;
        }

        /// <summary>
        /// Deletes one file whose name is appended straight after "A:"; a failure is only logged
        /// and never changes error, so a partial delete does not stop the test.
        /// </summary>
        private void FTPDeleteFile(string filename, string user, string password)
        {
            try
            {
                FtpWebRequest deleteRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "//A:" + filename));
                deleteRequest.Credentials = new NetworkCredential(user, password);
                deleteRequest.Method = WebRequestMethods.Ftp.DeleteFile;
                FtpWebResponse response1 = (FtpWebResponse)deleteRequest.GetResponse();
                deleteRequest = null;
                TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + "|OK|" + "\r\n");
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + "|ERROR|" + "\r\n");
            }
        }
        /// <summary>
        /// Copies two saved options into the tree: node 3 is checked only for the exact text
        /// "true", while node 2 is checked for any value other than "false", including an empty
        /// one.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            if (FormStart.SAVEDATA[13] == "true")
            {
                treeView1.Nodes[3].Checked = true;
            }
            else
            {
                treeView1.Nodes[3].Checked = false;
            }
            if (FormStart.SAVEDATA[15] != "false")
            {
                treeView1.Nodes[2].Checked = true;
            }
            else
            {
                treeView1.Nodes[2].Checked = false;
            }
            TbLog.Text = DateTime.Now.ToString() + ": Waiting for button START...  \r\n";
        }
        /// <summary>
        /// Only arms the timer, so the click handler returns and the logs are cleared on the tick
        /// before Start begins.
        /// </summary>
        private void BtStart_Click(object sender, EventArgs e)
        {
            ReadStart.Enabled = true;
        }
        private void ReadStart_Tick(object sender, EventArgs e)
        {
            // Disabled first so the 500 ms timer fires once per click even though Start runs for a
            // long time.
            ReadStart.Enabled = false;
            TbLog.Clear();
            TbLog.Refresh();
            TbProtocol.Clear();
            TbProtocol.Refresh();
            Start();
        }

        private void FormUI010_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }


        /// <summary>
        /// Reopens the serial port on the port name from SAVEDATA[5] and sends the standard SCPI
        /// *IDN? identity query; the answer is only logged and never sets error.
        /// </summary>
        private void StartTest()
        {
            if (FormStart.CalibratorPort.IsOpen)
            {
                FormStart.CalibratorPort.Close();
            }
            FormStart.CalibratorPort.PortName = FormStart.SAVEDATA[5];
            if (!FormStart.CalibratorPort.IsOpen)
            {
                FormStart.CalibratorPort.Open();
                // Discards stale bytes so the ReadLine below reads the reply to this query.
                FormStart.CalibratorPort.DiscardOutBuffer();
                FormStart.CalibratorPort.DiscardInBuffer();
            }
            else
            {
                FormStart.CalibratorPort.Close();
                FormStart.CalibratorPort.Open();
            }
            Thread.Sleep(500);
            FormStart.CalibratorPort.Write("*IDN?\r\n");
            Thread.Sleep(500);
            // A one-second read timeout means a silent port ends in the catch block and logs "not
            // connected".
            FormStart.CalibratorPort.ReadTimeout = 1000;
            try
            {
                if (FormStart.CalibratorPort.ReadLine().Contains("DP832A"))
                {
                    TbLog.AppendText(System.DateTime.Now.ToString() + ": Power source RIGOL DP832A connected!\r\n");

                }
                else
                {
                    TbLog.AppendText(System.DateTime.Now.ToString() + ": Power source RIGOL DP832A not connected!\r\n");
                }
            }
            catch
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": Power source RIGOL DP832A not connected!\r\n");
            }
        }
        /// <summary>
        /// Sets channel 1 to 24 V with a 1.5 A limit, turns it on, waits 8 s, then reads the power
        /// and accepts values strictly between 5.5 and 7.5 W.
        /// </summary>
        private void MinPowerTest()
        {
            FormStart.CalibratorPort.Write(":INST CH1\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":CURR 1.5\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":VOLT 24\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":OUTP CH1,ON\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH1,24V,0.5A,ON\r\n");
            Thread.Sleep(8000);
            FormStart.CalibratorPort.Write(":MEAS:POWE? CH1\r\n");
            try
            {
                minpower = Convert.ToDouble(FormStart.CalibratorPort.ReadLine().Replace(".", ","));
                if (minpower > 5.5 & minpower < 7.5)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W " + "\t\t|OK|\r\n");
                }
                else
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W " + "\t\t|BAD|\r\n");
                    DialogResult result1 = MessageBox.Show("Příkon MXPLC_BECK je " + minpower.ToString() + "W. Chcete pokračovat v testu?", "Příkon modulu", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                    if (result1 == DialogResult.Yes)
                    {
                        error = false;
                    }
                    else
                        error = true;
                }                
            }
            catch
            {
                // A read timeout or parse failure lands here; the operator's answer decides error
                // just as for an out-of-range value.
                TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W " + "\t\t|UKNOWN|\r\n");
                DialogResult result1 = MessageBox.Show("Nebylo možné zjistit příkon modulu! Chcete pokračovat v testu?", "Příkon modulu", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                if (result1 == DialogResult.Yes)
                {
                    error = false;
                }
                else
                    error = true;
            }
        }
        #region Vzhled
        delegate void BarCodeEnd();
        #endregion
    }
}
