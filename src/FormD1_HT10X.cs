/*
 * Runs a station screen that works board after board: it resets the view, reads a board serial
 * through a modal scan dialog, asks the operator how to go on and then calls Test. Test counts the
 * fixture use, programs the board when the first tree node is checked, cuts fixture power, reports
 * the result to the server, and can register the firmware and print a label. Fixture outputs are
 * set through ModbusMaskWriteFunction, which reads, changes and writes back holding registers of
 * slave 1. Firmware goes in through an external programmer process or an FTP upload. The shared
 * error flag decides the reported result, the OK/ERROR banner and the email. Everything runs on
 * the UI thread, and Application.DoEvents keeps the log boxes repainting between blocking calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Net;
using Modbus_Poll_CS;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;

namespace AutoTester3
{
    #region Variables
    public partial class FormD1_HT10X : Form
    {
        /// <summary>
        /// Source of station settings read by key, such as the Modbus port, the programmer
        /// executable and the fixture id.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Serial Modbus master that the constructor opens and FormMCIOII_FormClosed closes;
        /// ModbusMaskWriteFunction is the only code here that sends through it.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Public and static, so it is shared by all instances; Start clears it at the beginning of
        /// every board.
        /// </summary>
        public static string mac = "";
        /// <summary>
        /// Single-register buffer used by ModbusMaskWriteFunction; the read fills it by ref, and
        /// the same array is then changed and written back.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Per-board failure flag: Start clears it, ShowError sets it, and EndTest reports it to
        /// the server and chooses the banner from it.
        /// </summary>
        private bool error;
        private string addressID = "0";
        /// <summary>
        /// Kept across boards, so once the operator declines a label in CreateLabel, later boards
        /// in this session are not asked again.
        /// </summary>
        private bool printlabel = true;
        private string DPSmainserialnumber;
        private string DPSname = "";
        private string FWID = "";
        /// <summary>
        /// Reused for several server replies; each caller splits the reply into lines and reads
        /// mostly element 0.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Fields of one firmware line from the server, split on ';' in FindFWs.
        /// </summary>
        private string[] rozdelenaradka;
        private string uploadedFWfile = "";

        // create a delegate for the event to transfer barcode from the form to this form
        private delegate void BarCodeEnd();
        #endregion

        /// <summary>
        /// Opens the Modbus port as soon as the form is built, with 8 data bits, no parity and one
        /// stop bit; the baud setting must parse as a number or Convert throws.
        /// </summary>
        public FormD1_HT10X()
        {
            InitializeComponent();
            MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
        }

        /// <summary>
        /// Start loops until the operator chooses to stop, so this Load handler does not return
        /// while boards are being processed.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Marshals the end of a scan back to the UI thread with Invoke, because BarCodeReadEnd
        /// touches the text boxes.
        /// </summary>
        private void FrmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }

        /// <summary>
        /// Works only on a non-empty FormStart.barcode. Six characters are accepted; any other
        /// length opens a new scan dialog that calls back here when it closes, so scanning repeats
        /// until the length is right.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" & FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // The header (module, serial, date) is put above the existing protocol text,
                    // so the newest header ends up first.
                    string previousProtocol = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tMXIO  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(previousProtocol);
                    try
                    {
                        // The per-serial report file sits in the folder held by
                        // FormStart.SAVEDATA[21]. The current protocol, a separator line and then
                        // the old file contents are combined, so each run is added at the top of
                        // the file.
                        string path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder content = new StringBuilder();
                        using (StreamReader reader = new StreamReader(path))
                        {
                            content.AppendLine(TbProtokol.Text);
                            content.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            content.Append(reader.ReadToEnd());
                            reader.Close();
                        }
                        // The reader is closed before the writer opens the same path; all the text
                        // is in memory by then, so the file can be rewritten in full.
                        using (StreamWriter writer = new StreamWriter(path))
                        {
                            writer.Write(content.ToString());
                        }
                    }
                    catch
                    {
                        // Reached when the file cannot be read, for example on the first run for
                        // this serial; a new file is written that holds only the current protocol.
                        string path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter writer = new StreamWriter(path);
                        writer.WriteLine(TbProtokol.Text);
                        writer.Close();
                    }
                }
                else
                {
                    MessageBox.Show("Rescan barcode! ", "Rescan barcode!", MessageBoxButtons.OK);
                    FormBarCode frmBarCode = new FormBarCode(6);
                    frmBarCode.FormClosed += new FormClosedEventHandler(FrmBarCode_FormClosed);
                    frmBarCode.Show();
                }
            }
        }

        /// <summary>
        /// Each pass of the loop handles one board. It resets the flags, nodes and logs, cuts the
        /// fixture power, scans the serial, waits for the board to be inserted and runs Test. It
        /// then asks whether to go on.
        /// </summary>
        private void Start()
        {
            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);
            while (true)
            {
                BtInfo.Visible = false;
                treeView1.SelectedNode = null;
                error = false;
                uploadedFWfile = "";
                FWID = "";
                mac = "";
                // Prepares the log and protocol text boxes for the new board, before any Writelog
                // call.
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // All steps are re-enabled for every board, since ShowError and UploadChip uncheck
                // nodes during the previous one.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                Writelog("Odpojení napájení.");
                // Clears the low eight bits of register 9 (mask 255, value 0), the same write that
                // FinalniNastaveni and ShowError use.
                ModbusMaskWriteFunction(1, 9, 255, 0);
                FormStart.qrcode = null;
                FormQRCode qrForm = new FormQRCode("Načti DPS");
                qrForm.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // A missing, all-zero or shorter-than-five-character serial sets the error through
                // ShowError. The loop still goes on, but ShowError has unchecked both nodes, so
                // Test only cuts power and sends an error report for this board.
                if (string.IsNullOrEmpty(DPSmainserialnumber) || DPSmainserialnumber == "000000" || DPSmainserialnumber.Length < 5)
                {
                    ShowError("Načtena DPS s číslem " + DPSmainserialnumber);
                }
                Writelog("Načtena DPS s číslem " + DPSmainserialnumber);
                FormWhatDoNext whatNext = new FormWhatDoNext("Vložte DPS", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                whatNext.ShowDialog();
                // Return values 1 to 3 all run the test, and 4 closes the form; any other value
                // skips straight to the continue prompt.
                switch (FormStart.returnvalue)
                {
                    case 1:
                    case 2:
                    case 3:
                        Test();
                        break;
                    case 4:
                        FormStart.work = "";
                        Close();
                        return;
                }
                whatNext = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                whatNext.ShowDialog();
                // Only 1 starts the next board. 3 closes the form and returns; 4 and every other
                // value return from Start and leave the form open.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        break;
                    case 3:
                        FormStart.work = "";
                        Close();
                        return;
                    case 4:
                        FormStart.work = "";
                        return;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Steps depend on the node check boxes. Power-off and result reporting always run, even
        /// after an error, while programming and labelling run only if their node is still checked.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            if (treeView1.Nodes[0].Checked)
            {
                NahratFW(treeView1.Nodes[0]);
                // DoEvents lets the tree and log repaint between long steps, because all of them
                // block the UI thread.
                Application.DoEvents();
            }
            FinalniNastaveni();
            EndTest();
            Application.DoEvents();
            if (treeView1.Nodes[1].Checked)
            {
                CreateLabel(FormStart.moduleID, treeView1.Nodes[1]);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Uploads the protocol and the log under the board serial, each with the error flag. It
        /// then shows a green OK with two beeps, or a red ERROR with three short beeps and an email
        /// of the log.
        /// </summary>
        private void EndTest()
        {
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                if (!error)
                {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    Console.Beep(700, 200);
                    Thread.Sleep(200);
                    Console.Beep(700, 200);
                }
                else
                {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    Console.Beep(700, 100);
                    Thread.Sleep(100);
                    Console.Beep(700, 100);
                    Thread.Sleep(100);
                    Console.Beep(700, 100);
                    email.SEND(this.Name, TbLog.Text);
                }
                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
            }
            catch (InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Only the first error of a board acts, because later calls find error already true. It
        /// cuts power, flashes register 11, offers an error label, appends the message to the
        /// protocol, unchecks every step and sets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                Writelog("Odpojení napájení.");
                ModbusMaskWriteFunction(1, 9, 255, 0);
                // Mask 65535 replaces the whole register, so these writes alternate register 11
                // between exactly 3840 and 0 three times, 200 ms apart, and leave it at 0.
                ModbusMaskWriteFunction(1, 11, 65535, 3840);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 0);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 3840);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 0);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 3840);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 0);
                FormWhatDoNext whatNext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                whatNext.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // The message is padded to 130 characters and cut into 60 and 70: a
                        // 7-character message gives line2 as those 7 characters plus 53 spaces and
                        // line3 as 70 spaces. Text past 130 characters does not reach the label.
                        chyba = chyba.PadRight(130, ' ');
                        string line1 = "ERROR: ";
                        string line2 = chyba.Substring(0, 60);
                        string line3 = chyba.Substring(60, 70);
                        string user = FormStart.uzivatelJmeno;
                        string date = DateTime.Now.ToString();
                        string serial = DPSmainserialnumber;
                        string barcode = DPSmainserialnumber;
                        string status = "ERROR";
                        string count = "1";
                        string printer = FormStart.printerNAME;
                        PrintLabelviamng label = new PrintLabelviamng();
                        label.Print(line1, line2, line3, user, date, serial, barcode, status, count, printer);
                        break;
                    case 3:
                        break;
                }
                // Uses the padded message when a label was printed, so the protocol line then
                // carries trailing spaces.
                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Loads the firmware table for a product into FormStart.FW, one row per non-empty reply
        /// line after the first. Columns 0 to 5 take fields 4, 3, 2, 0, 6 and 5, and forward
        /// slashes in field 2 become backslashes, giving a local folder path.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // A reply with fewer than two lines counts as no firmware: ShowError is called and
            // false returned.
            if (datafromserver.Length > 1)
            {
                // The first line is blanked, so the loop below skips it like any other empty line.
                datafromserver[0] = "";
                int index = 0;
                // Rows are allocated for every non-empty line after the first, so every row is
                // filled.
                FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 6];
                foreach (string line in datafromserver)
                {
                    if (line != "")
                    {
                        rozdelenaradka = line.Split(';');
                        FormStart.FW[index, 0] = rozdelenaradka[4];
                        FormStart.FW[index, 1] = rozdelenaradka[3];
                        FormStart.FW[index, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[index, 3] = rozdelenaradka[0];
                        FormStart.FW[index, 4] = rozdelenaradka[6];
                        FormStart.FW[index, 5] = rozdelenaradka[5];
                        Writelog("Nalezený FW #" + index.ToString() + ": " + line);
                        index++;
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

        /// <summary>
        /// First asks the server to release the board for programming. Only a first reply line
        /// containing "OK" switches register 9 to 18 within its low byte and programs the U1
        /// firmware; any other reply goes to ShowError.
        /// </summary>
        private void NahratFW(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {
                string[] response = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?");
                if (response[0].Contains("OK") & response[0] != null)
                {
                    Writelog("DPS uvolněna k programování." + response[0]);
                    ModbusMaskWriteFunction(1, 9, 255, 18);
                    Writelog("Programmer adapter connected to processor.");
                    UploadChip("U1", node);
                    Writelog("Programmer adapter disconnected ...");
                }
                else
                {
                    Writelog("DPS neuvolněna k programování." + response[0]);
                    ShowError("DPS neuvolněna k programování.\r\n" + response[0]);
                }
                treeView1.Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Uploads every file of the folder to the fixed FTP host, 2048 bytes at a time with a 5 s
        /// timeout. A failing file is logged and sent to ShowError while the loop goes on. The
        /// method returns true in every case, so callers learn of failures only through error and
        /// the log.
        /// </summary>
        private bool FTPUploadfile(string folder, string user, string password)
        {
            string[] files = Directory.GetFiles(folder, "*.*");
            foreach (string file in files)
            {
                error = false;
                try
                {
                    FileInfo fileInfo = new FileInfo(file);
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + findsetting.FindValueOf("HT10XIP") + "/" + fileInfo.Name));
                    request.Credentials = new NetworkCredential(user, password);
                    request.KeepAlive = false;
                    request.Timeout = 5000;
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.UseBinary = true;
                    request.ContentLength = fileInfo.Length;
                    int bufferLength = 2048;
                    byte[] buffer = new byte[bufferLength];
                    Thread.Sleep(200);
                    FileStream fileStream = fileInfo.OpenRead();
                    Thread.Sleep(200);
                    Stream requestStream = request.GetRequestStream();
                    int bytesRead = fileStream.Read(buffer, 0, bufferLength);
                    while (bytesRead != 0)
                    {
                        requestStream.Write(buffer, 0, bytesRead);
                        bytesRead = fileStream.Read(buffer, 0, bufferLength);
                    }
                    requestStream.Close();
                    fileStream.Close();
                    TbLog.AppendText(DateTime.Now.ToString() + " Uploading file OK : " + file + "\r\n");
                }
                catch
                {
                    TbLog.AppendText(DateTime.Now.ToString() + " Uploading file ERROR : " + file + "\r\n");
                    ShowError("Uploading file ERROR: " + file);
                }
            }
            return true;
        }

        /// <summary>
        /// Checks every firmware row against every processor type. A row is used when its column 1
        /// contains the type name and its column 0 contains oznaceninaDPS. A hit then needs a
        /// non-empty programming function and a serial, after which the server is asked whether the
        /// board is free.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            for (int fwIndex = 0; fwIndex < FormStart.FW.GetLength(0); fwIndex++)
            {
                for (int procIndex = 0; procIndex < FormStart.PROCESORTYPE.GetLength(0); procIndex++)
                {
                    if (!FormStart.FW[fwIndex, 1].Contains(FormStart.PROCESORTYPE[procIndex, 0]))
                        continue;
                    if (!FormStart.FW[fwIndex, 0].ToString().Contains(oznaceninaDPS))
                        continue;

                    string programFunction = FormStart.PROCESORTYPE[procIndex, 1];
                    // The function name serves only as a gate: when it is empty the operator is
                    // told to program by hand, and nothing is uploaded for this pair.
                    if (programFunction == "")
                    {
                        MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                    else if (DPSmainserialnumber != "" & DPSmainserialnumber != null)
                    {
                        datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + FormStart.FW[fwIndex, 5], "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                        bool upload = false;
                        // Codes 2 and 3 let the operator ask the server to release the board, and
                        // uploading goes ahead only if that reply contains "OK". A declined or
                        // failed release and every other error code go to ShowError.
                        if (datafromserver[0].Contains("error;1"))
                        {
                            ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                        }
                        else if (datafromserver[0].Contains("error;2"))
                        {
                            DialogResult answer = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                            if (answer == DialogResult.Yes)
                            {
                                string[] response = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + response[0] + "\r\n");
                                if (response[0].Contains("OK") & response[0] != null)
                                {
                                    upload = true;
                                }
                                else
                                {
                                    ShowError("Desku nebylo možné uvolnit k programování!\r\n" + response[0]);
                                }
                            }
                            else
                            {
                                ShowError(datafromserver[0].Replace("error;", ""));
                            }
                        }
                        else if (datafromserver[0].Contains("error;3"))
                        {
                            DialogResult answer = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                            if (answer == DialogResult.Yes)
                            {
                                string[] response = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0].Replace("error;", "") + "\r\n");
                                if (response[0].Contains("OK"))
                                {
                                    upload = true;
                                }
                                else
                                {
                                    ShowError("Desku nebylo možné uvolnit k programování!\r\n" + response[0]);
                                }
                            }
                            else
                            {
                                ShowError(datafromserver[0].Replace("error;", ""));
                            }
                        }
                        else if (datafromserver[0].Contains("error;4") || datafromserver[0].Contains("error;5") || datafromserver[0].Contains("error;6"))
                        {
                            ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                        }
                        else if (datafromserver[0].Contains("error;"))
                        {
                            ShowError(datafromserver[0].Replace("error;", ""));
                            // Leaves only the processor-type loop; the remaining firmware rows are
                            // still checked.
                            break;
                        }
                        else
                        {
                            upload = true;
                        }

                        if (upload)
                        {
                            if (oznaceninaDPS == "U1")
                            {
                                // Only the first file that Directory.GetFiles returns from the
                                // firmware folder is flashed; an empty folder makes the index
                                // throw.
                                string[] firmwareFiles = Directory.GetFiles(FormStart.FW[fwIndex, 2], "*.*");
                                if (UploadSTlink(firmwareFiles[0]))
                                {
                                    Writeprotocol("FW", FormStart.FW[fwIndex, 2].ToString(), "OK");
                                    FWID = FormStart.FW[fwIndex, 3];
                                    uploadedFWfile = FormStart.FW[fwIndex, 2];
                                    node.BackColor = Color.LightGreen;
                                    // The node is unchecked after the attempt whether it worked or
                                    // not; the colour shows the result.
                                    node.Checked = false;
                                }
                                else
                                {
                                    Writeprotocol("FW", "FW: " + FormStart.FW[fwIndex, 2].ToString(), "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                    ShowError("Nepodařilo se nahrát FW.");
                                }
                            }
                            // The WEB branch uploads the whole folder over FTP; this form only
                            // calls UploadChip with "U1".
                            if (oznaceninaDPS == "WEB")
                            {
                                if (FTPUploadfile(FormStart.FW[fwIndex, 2], "root", "<ftp-password>"))
                                {
                                    Writeprotocol("FW", FormStart.FW[fwIndex, 2].ToString(), "OK");
                                    FWID = FormStart.FW[fwIndex, 3];
                                    uploadedFWfile = FormStart.FW[fwIndex, 2];
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                }
                                else
                                {
                                    Writeprotocol("FW", "FW: " + FormStart.FW[fwIndex, 2].ToString(), "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the programmer executable named in the STlinksoftware setting, with -P, the
        /// quoted file and the address 0x08000000, and blocks the UI thread until it exits. Exit
        /// code 0 means success, any other code failure.
        /// </summary>
        private bool UploadSTlink(string firmware)
        {
            Writelog("Nahrávání FW...");
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.FileName = findsetting.FindValueOf("STlinksoftware");
            startInfo.Arguments = " -P \"" + firmware + "\" 0x08000000";
            startInfo.UseShellExecute = false;
            process.StartInfo = startInfo;
            process.Start();
            process.WaitForExit();
            string exitCode = process.ExitCode.ToString();
            Writelog("Exitcode: " + exitCode);
            if (exitCode == "0")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Read-modify-write of one holding register on slave address, so that only masked bits
        /// change. Register is 1-based and the bus address is register - 1. Example: register 9
        /// holding 0x1234, mask 255, setvalue 18 reads address 8, clears to 0x1200, sets 0x1212 and
        /// writes it back.
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] &= (ushort)~mask;
            // setvalue is ORed without masking, so bits of setvalue outside mask are set as well.
            values[0] |= setvalue;
            // After a failed read the write is sent only with a full mask, where values[0] is set
            // entirely from setvalue.
            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
                if (mask != 65535) return;
            }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
            }
        }

        /// <summary>
        /// Opens the clicked picture's file with the shell's default program; senders that are not
        /// PictureBox are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox picture = sender as PictureBox;
            if (picture != null)
            {
                Process.Start(picture.ImageLocation);
            }
        }

        /// <summary>
        /// Polls the PLC statistics every 500 ms until the evaluator reaches the given state; there
        /// is no timeout, so the call blocks until then.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics stats;
            do
            {
                client.GetPlcStatistics(plcAddr, out stats);
                Thread.Sleep(500);
            } while (!(stats.EvalState == stateToWaitFor));
        }

        /// <summary>
        /// Same polling as the overload above, ending when either of the two states is reached.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics stats;
            do
            {
                client.GetPlcStatistics(plcAddr, out stats);
                Thread.Sleep(500);
            } while (stats.EvalState != stateToWaitFor && stats.EvalState != stateToWaitFor2);
        }

        /// <summary>
        /// Appends a timestamped line to the log box. Refresh and DoEvents make the line appear at
        /// once, even while later code blocks the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Writes one protocol line whose status sits after column 70. With fce "FW" and a
        /// 20-character message the text is 24 characters, so 46 spaces follow before "|OK|". Text
        /// of 70 characters or more gets no padding.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string text = fce + ": " + message;
            int padding = 70 - text.Length;
            string paddedText = text;
            for (int n = 0; n < padding; n++)
            {
                paddedText += " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + paddedText + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Waits two seconds, then clears the low byte of register 9, the same power-off write
        /// Start uses before each board.
        /// </summary>
        private void FinalniNastaveni()
        {
            Thread.Sleep(2000);
            Writelog("Odpojení napájení.");
            ModbusMaskWriteFunction(1, 9, 255, 0);
            Writelog("Konec testu.");
        }

        /// <summary>
        /// Reports the programmed firmware for this board to the server, together with the order
        /// item, addressing, fixture and employee ids. Only a first reply line equal to "OK;" plus
        /// the serial counts as success; any other reply is shown and written to the protocol.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                // On success a label is offered only while printlabel is true. Choice 3 prints and
                // keeps asking for later boards; choice 1 or any other value stops the prompt for
                // the rest of the session.
                if (printlabel)
                {
                    FormWhatDoNext whatNext = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    whatNext.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            printlabel = false;
                            break;
                        case 3:
                            string line1 = "Otestovano na: " + FormStart.kazetaNAME;
                            string line2 = "PN: " + FormStart.moduleID;
                            // Two fixed folder prefixes are removed from uploadedFWfile so the
                            // label shows a shorter path.
                            string line3 = DPSname + " " + uploadedFWfile.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                            string user = FormStart.uzivatelJmeno;
                            string date = DateTime.Now.ToString();
                            string serial = DPSmainserialnumber;
                            string barcode = "DPSSN: " + DPSmainserialnumber;
                            string status = "TESTED";
                            string count = "1";
                            string printer = FormStart.printerNAME;
                            PrintLabelviamng label = new PrintLabelviamng();
                            label.Print(line1, line2, line3, user, date, serial, barcode, status, count, printer);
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
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
            }
        }
    }
}
