/*
 * Runs one programming cycle per board in a loop that starts when the form loads: Start collects
 * the board's codes through FindComponents, then Test runs the four tree-view steps in order, and
 * EndTest and Evidence report, e-mail and label the result. The steps share state through fields:
 * FindComponents fills the board serial and the component string, FindFWs fills DPSID and FWID,
 * and every step reads or sets the error flag. ShowError is the one place that marks a cycle as
 * failed, and it unchecks every tree node so Test skips the steps still to come. Each server reply
 * is split into lines in datafromserver, which every request overwrites.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    public class FormR25_SGIM : Form
    {
        public static SerialPort MasterPort = new SerialPort();

        public static int results = 1;
        /// <summary>
        /// Holds the first .hex file found in the folder of the last firmware row that FindFWs
        /// read.
        /// </summary>
        private string slozkaFinalRT;
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Failure flag for the current board. Start clears it at the top of every cycle, ShowError
        /// sets it, and EndTest and Evidence read it to choose between the OK and ERROR paths.
        /// </summary>
        private bool error;

        /// <summary>
        /// Code scanned for the board row in FindComponents. Start clears it before each scan, and
        /// it is then sent as the board serial to the server, printed on labels and used in the
        /// registration check in Mechanical.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSname;
        /// <summary>
        /// Set by FindFWs from the firmware list. NahratBootloader and NahratAplikaci send it in
        /// the availability query, so FindFWs must run before them.
        /// </summary>
        private string DPSID;

        /// <summary>
        /// Always sent as id_adresace in the registration request in Mechanical, and nothing in
        /// this form changes it.
        /// </summary>
        private string ADDRESSid = "0";

		/// <summary>
		/// Comma-separated list of firmware ids built by FindFWs, for example "12,15," after two
		/// rows. Start resets it each cycle and Mechanical sends it to the server.
		/// </summary>
		string FWID;
		string[] datafromserver2;
		/// <summary>
		/// Component serials for the registration request, built as "PN&lt;id&gt;~&lt;code&gt;;"
		/// per scanned component. For example, part 123 with code ABC adds "PN123~ABC;".
		/// </summary>
		string SPtoauthorization; 

		/// <summary>
		/// Once the operator declines a success label, this stays false, and Evidence stops asking
		/// for the rest of this form's life, because Start never sets it back.
		/// </summary>
		private bool printlabel = true;

        private SendDataToServer SERVER = new SendDataToServer();

        private System.ComponentModel.IContainer components = null;

		private TextBox TbLog;
		private TextBox TbProtokol;
		private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        private Button BtInfo;
        private Label LbInfo;

        /// <summary>
        /// Shared reply buffer. Every server call replaces it, so a method must read what it needs
        /// from it before the next request.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;

        private delegate void BarCodeEnd();

        /// <summary>
        /// Building the controls also hooks Load to FormR25_Load, which is what starts the
        /// programming loop.
        /// </summary>
        public FormR25_SGIM()
        {
            InitializeComponent();
        }
        #region form

        private void FormR25_Load(object sender, EventArgs e)
        {
            Start();
        }
        /// <summary>
        /// The only subscription to this handler is made in BarCodeReadEnd, so closing a rescan
        /// dialog runs the barcode check again.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        /// <summary>
        /// Accepts only a six-character barcode. It puts a header with module, serial and time on
        /// top of the protocol box, then prepends that protocol to the per-serial text file in the
        /// folder held in FormStart.SAVEDATA[21]. A null or empty barcode does nothing at all.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" & FormStart.barcode != null)
            {

                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // The header has to appear before the lines already logged, so the current
                    // text is saved, the box is rewritten, and the saved text is appended back.
                    string tempProtokol = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tIMXRT  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(tempProtokol);
                    try
                    {
                        string path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        var strNewText = new StringBuilder();
                        // Opening the reader throws when no file exists yet for this serial. The
                        // catch block then creates the file with the current protocol alone.
                        using (StreamReader sr = new StreamReader(path))
                        {
                            // The newest protocol goes on top, then a separator line, then the
                            // file's earlier contents, so the file reads newest first.
                            strNewText.AppendLine(TbProtokol.Text);
                            strNewText.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            strNewText.Append(sr.ReadToEnd());
                            sr.Close();
                        }
                        using (StreamWriter sw = new StreamWriter(path))
                        {
                            sw.Write(strNewText.ToString());
                        }
                    }
                    catch
                    {
                        string path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter sw = new StreamWriter(path);
                        sw.WriteLine(TbProtokol.Text);
                        sw.Close();
                    }
                }
                else
                {
                    // Any other length, for example a seven-character scan, shows a message and
                    // opens a new six-character scan dialog. Closing that dialog re-enters this
                    // method through frmBarCode_FormClosed, and this repeats until a valid code or
                    // an empty one arrives.
                    string text = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons but = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(text, caption, but);
                    FormBarCode accept = new FormBarCode(6);
                    accept.FormClosed += new System.Windows.Forms.FormClosedEventHandler(frmBarCode_FormClosed);
                    accept.Show();
                }
            }
        }
        #endregion

        #region ProgramOne
        /// <summary>
        /// Called from Load, so the whole loop runs inside the load handler on the UI thread.
        /// Controls repaint only through the modal dialogs and the Application.DoEvents calls made
        /// in Writelog, Writeprotocol and Test.
        /// </summary>
        private void Start()
        {
            BtInfo.Visible = false;
            this.Text = FormStart.moduleNAME; 
			findpic.FIND("automat", splitContainer5.Panel2, Name);

            bool cy = true;
            while (cy == true)
            {

                // These values are reset each pass so one board's FW ids, component codes and
                // failure state do not carry over to the next board.
                treeView1.SelectedNode = null;
                FWID = ""; error = false;
                LbInfo.Visible = false;
				SPtoauthorization = "";


                // Must run before Test: it collects the board serial and component codes that the
                // later server requests send.
                FindComponents(FormStart.moduleID);

                FormWhatDoNext accept = new FormWhatDoNext(
                    "Vlož DPS do fixtury",
                    "DPS vložena",
                    "",
                    "",
                    "",
                    Color.LightGreen,
                    Color.Salmon,
                    Color.Salmon,
                    Color.LightGray,
                    Color.LightGray, 
                    "\\automat\\01_vefixture.jpg");
                accept.ShowDialog();
                // Only value 1 adds the log line. Any other answer still goes on to Test.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        Writelog("DPS vložena do fixtury");
                        break;

                    default:
                        break;
                };

                Test();

                using (var form = new FormWhatDoNext(
                "Jak chcete pokračovat?",
                "Naprogramovat další",
                "",
                "Zavřít okno",
                "Nezavírat",
                Color.LightGray,
                Color.LightGray,
                Color.LightGray,
                Color.LightGray,
                Color.LightGray,
                ""))
                {
                    form.ShowDialog();
                }
                // FormStart.returnvalue holds the button chosen in the dialog. Value 1 runs
                // another board. Values 2 and 3 close the form and set FormStart.work to
                // "mechanical" or to empty. Value 4 and any other value end the loop but leave the
                // form open.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        cy = true;
                        break;
                    case 2:
                        FormStart.work = "mechanical";
                        this.Close();
                        cy = false;
                        break;
                    case 3:
                        FormStart.work = "";
                        this.Close();
                        cy = false;
                        break;
                    case 4:
                        FormStart.work = "";
                        cy = false;
                        break;
                    default:
                        cy = false;
                        break;

                };

            };
        }
        #endregion

        #region TESTS
        /// <summary>
        /// Runs the four steps in the order the tree nodes are added in InitializeComponent,
        /// indices 0 to 3. A step runs only while its node is still checked, and ShowError unchecks
        /// all nodes, so the first reported failure skips every step after it. A false return from
        /// either upload step goes through ShowError; other outcomes show by node colour and the error flag.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

            // Every node is re-checked and turned grey first, so the previous board's colours and
            // unchecked state do not affect this run.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            };
            treeView1.SelectedNode = null;
            treeView1.Refresh();


            if (treeView1.Nodes[0].Checked)
            {
                // FindFWs runs here, before the bootloader step, because it sets DPSID for the
                // availability query and FWID for Mechanical.
                if (FindFWs(FormStart.moduleID) && !NahratBootloader(treeView1.Nodes[0]))
                    ShowError(datafromserver[0].Replace("error;", ""));
                Application.DoEvents();
            };

            if (treeView1.Nodes[1].Checked)
            {
                if (!NahratAplikaci(treeView1.Nodes[1]))
                    ShowError(datafromserver[0].Replace("error;", ""));
                Application.DoEvents();
            };

            if (treeView1.Nodes[2].Checked)
            {
                TestAPPRUN(treeView1.Nodes[2]);
                Application.DoEvents();
            };

            if (treeView1.Nodes[3].Checked)
            {
                Mechanical(treeView1.Nodes[3]);
                Application.DoEvents();
            };

            // EndTest and Evidence run even when a step failed. They choose their own path from
            // the error flag.
            EndTest();
            Application.DoEvents();

            Evidence(FormStart.moduleID);
            Application.DoEvents();
        }
        /// <summary>
        /// Acts only on the first failure in a cycle. The error guard makes any later calls return
        /// without doing anything, so the operator sees one label prompt and the protocol gets one
        /// ERROR line.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                using (var form = new FormWhatDoNext(
                chyba + "\r\nChcete vytisknout označovací štítek?\r\n",
                "Vytisknout",
                "",
                "Netisknout",
                "",
                Color.LightGray,
                Color.LightGray,
                Color.LightGray,
                Color.LightGray,
                Color.Salmon,
                ""))
                {
                    form.ShowDialog();
                }
                switch (FormStart.returnvalue)
                {
                    case 1:


                        // Padding to 130 characters makes both substrings valid for any message
                        // length. For example, a 37-character message gives its first 25
                        // characters on one label line and the other 12 plus 13 spaces on the
                        // next. The padded text also goes into the protocol and log.
                        chyba = chyba.PadRight(130, ' ');
                        string par1 = "ERROR: ";
                        string par2 = chyba.Substring(0, 25);
                        string par3 = chyba.Substring(25, 25);
                        string par4 = FormStart.uzivatelJmeno;
                        string par5 = DateTime.Now.ToString();
                        string par6 = DPSmainserialnumber;
                        string par7 = "DPSSN: " + DPSmainserialnumber;
                        string par8 = "ERROR";
                        string par9 = "1";
                        string par10 = FormStart.printerNAME;

                        PrintLabelviamng label = new PrintLabelviamng();
                        label.Print(par1, par2, par3, par4, par5, par6, par7, par8, par9, par10);

                        break;
                    case 3:
                        break;
                };
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Unchecking every node is what stops Test from running the steps that remain.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }
        #endregion

        #region SPECIALFUNKTIONS

        /// <summary>
        /// The protocol and log are always sent with the error flag, whatever the result. The big
        /// result button then turns green OK or red ERROR, and only a failure e-mails the log. An
        /// exception here is shown in a message box, so the cycle goes on to Evidence.
        /// </summary>
        private void EndTest()
        {
            try {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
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
                    email.SEND(this.Name, TbLog.Text);
                }
            }
            catch (Exception chybavestitku)
            {
                MessageBox.Show(chybavestitku.Message);
            }

        }

        #endregion

        #region MACHINEWORKS + SEARCHFILES
        /// <summary>
        /// Reads the firmware list for the module and fills FormStart.FW with one row per non-empty
        /// line, with columns processor mark, version, folder and id. It returns false after
        /// ShowError when the reply has no line beyond the first.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            //selecting FWs from server based on moduleID

            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";

                int x = 0;
                FormStart.FW = new string[datafromserver.Length - 1, 4];

                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(new char[] { ';' });
                        FormStart.FW[x, 0] = rozdelenaradka[4];   //FW_oznaceni_procesoru
                        FormStart.FW[x, 1] = rozdelenaradka[3];   //FW_verze
                        // Server paths use forward slashes; they become backslashes for local file
                        // access.
                        FormStart.FW[x, 2] = rozdelenaradka[2].Replace("/","\\");   //FW_slozka
                        FormStart.FW[x, 3] = rozdelenaradka[0];   //KompFW_id
                        // These fields are overwritten on every row, so the last row in the reply
                        // decides DPSname and DPSID.
                        DPSname = rozdelenaradka[6];
						DPSID = rozdelenaradka[5];
						FWID = FWID + rozdelenaradka[0] + ",";
						Writelog("FWID: " + FWID);

                        string slozkaSTM = rozdelenaradka[2].Replace("/","\\") ?? "";
                        // Each row's folder must hold at least one .hex file. The first one found
                        // is kept, and the last row's choice is what stays in slozkaFinalRT.
                        string[] soubory = Directory.GetFiles(slozkaSTM, "*.hex");
                        if (soubory.Length == 0)
                        {
                            ShowError("Nebyl nalezen soubor .hex ve složce FW: " + slozkaSTM);
                            return false;
                        }
                        slozkaFinalRT = soubory[0];

                        Writelog("Nalezený FW #" + x.ToString() + ": " + slozkaFinalRT);

                        x++;
                    };

                };
                
                    return true;

            }

            else
            {
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            };

        }

        /// <summary>
        /// Opens a clicked picture in the shell's default viewer. Any sender that is not a
        /// PictureBox is ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox picture = sender as PictureBox;

            if (picture != null)
            {
                Process.Start(picture.ImageLocation);
            }
        }
        #endregion

        #region PROTOCOLANDLOG
        /// <summary>
        /// Each line is stamped with the current time. DoEvents and Refresh make the text show up
        /// right away while the cycle's long steps block the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Pads the "fce: message" text with spaces to 70 characters so the status column lines up.
        /// For example, "FW: Upload FW - bootloader" is 26 characters and gets 44 spaces. Text
        /// already 70 characters or longer is not cut, and the loop adds nothing.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            string zprava = fce + ": " + message;

            int numberofspace = 70 - zprava.Length;
            string testname = zprava;
            for (int i = 0; i < numberofspace; i++)
            {
                testname = testname + " ";
            };

            TbProtokol.AppendText(DateTime.Now.ToString() + " " + testname + "|" + Status + "|\r\n");

            Application.DoEvents();
            TbProtokol.Refresh();
        }

        #endregion

        #region LABELS
        /// <summary>
        /// Only after an error-free cycle, and only while printlabel is still true. Here
        /// FormStart.returnvalue 3 prints the TESTED label and keeps asking on later boards, while
        /// 1 or any other value turns label prompts off for the rest of the form's life.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (!error)
            {
                if (printlabel)
                {
                    using (var form = new FormWhatDoNext(
                    "Deska byla úspěšně naprogramována. \r\n Chcete vytisknout označovací štítek?\r\n",
                    "Netisknout",
                    "",
                    "Vytisknout",
                    "",
                    Color.LightGray,
                    Color.LightGray,
                    Color.LightGray,
                    Color.LightGray,
                    Color.LightGreen,
                    ""))
                    {
                        form.ShowDialog();
                    }

                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            printlabel = false;
                            break;
                        case 3:
                            string par1 = "Otestovano na: " + FormStart.kazetaNAME;
                            string par2 = "PN: " + FormStart.moduleID + " ADR: ";
                            string par3 = "";
                            string par4 = FormStart.uzivatelJmeno;
                            string par5 = DateTime.Now.ToString();
                            string par6 = DPSmainserialnumber;
                            string par7 = "DPSSN: " + DPSmainserialnumber;
                            string par8 = "TESTED";
                            string par9 = "1";
                            string par10 = FormStart.printerNAME;

                            PrintLabelviamng label = new PrintLabelviamng();
                            label.Print(par1, par2, par3, par4, par5, par6, par7, par8, par9, par10);
                            printlabel = true;
                            break;
                        default:
                            printlabel = false;
                            break;
                    };
                }
            }
        }
        #endregion

        #region FWAPP
        /// <summary>
        /// Asks the server whether the scanned board may be programmed, then flashes the bootloader
        /// through UploadJLINK. Error codes 1, 4, 5 and 6 only show a message and return false
        /// without ShowError here; Test then reports the false return through ShowError.
        /// Codes 2 and 3 offer to release the board, and any other "error;" reply goes through
        /// ShowError.
        /// </summary>
        private bool NahratBootloader(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The server's raw first line is written as the status column, so the protocol keeps
            // the exact answer.
            Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
            if (datafromserver[0].Contains("error;1"))
            {
                MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            else if (datafromserver[0].Contains("error;2"))
            {
                DialogResult result1 = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                // Programming continues only if the operator agrees and the release reply contains
                // OK. Declining, or any reply without OK, returns false.
                if (result1 == DialogResult.Yes)
                {
                    string[] datafromserver1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    Writeprotocol("MAN", "Uvolnit desku k programování ? " + datafromserver1[0], "X");
                    if (datafromserver1[0].Contains("OK")) { } else
                        {
                            MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver1[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            return false;
                        }
                }
                else
                {
                    return false;
                }
            }
            else if (datafromserver[0].Contains("error;3"))
            {
                DialogResult result1 = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                if (result1 == DialogResult.Yes)
                {
                    string[] datafromserver1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    Writeprotocol("MAN", "Uvolnit desku k programování ? " + datafromserver1[0], "X");
                    if (datafromserver1[0].Contains("OK"))
                    {
                    }
                    else
                    {
                        MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver1[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }

            else if (datafromserver[0].Contains("error;4"))
            {
                MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            else if (datafromserver[0].Contains("error;5"))
            {
                MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            else if (datafromserver[0].Contains("error;6"))
            {
                MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            else if (datafromserver[0].Contains("error;"))
            {
                ShowError(datafromserver[0].Replace("error;", ""));
                return false;
            }
            else if (datafromserver[0] == "OK;" + FormStart.qrcode)
            {
            }

            string errorcode = "1";
			// U1a is the mark that JLINK.FoundFW uses to pick the bootloader image, and the start
			// address is passed as text to the command-line upload.
			bool Uploadresult = UploadJLINK("U1a", "0x60000000");  // FW1a - bootloader
            Thread.Sleep(1000);

			if (Uploadresult)
			{
				Writelog("Proběhlo nahrání FW - bootloader");
				Writeprotocol("FW", "Upload FW - bootloader", "OK");
			}
			else
			{
				Writelog("error: Nepodařilo se nahrát FW - bootloader.\n\r error code:" + errorcode + " -> Opakovat");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Nepodařilo se nahrát FW - bootloader.");
                return false;
            };
			
                
            // On success the node is unchecked as well, so it reads as done, and it is coloured
            // green.
            node.Checked = false;
            node.BackColor = Color.LightGreen;
            return true;

        }
        /// <summary>
        /// Runs the same availability check and release dialogs as NahratBootloader, then flashes
        /// the application image U1c to the same start address. Because the server is asked again,
        /// a board that was released before the bootloader step is checked once more here.
        /// </summary>
        private bool NahratAplikaci(TreeNode node)
        {
			datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
			if (datafromserver[0].Contains("error;1"))
            {
                MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            else if (datafromserver[0].Contains("error;2"))
            {
                DialogResult result1 = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                if (result1 == DialogResult.Yes)
                {
                    string[] datafromserver1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    Writeprotocol("MAN", "Uvolnit desku k programování ? " + datafromserver1[0], "X");
                    if (datafromserver1[0].Contains("OK")) { } else
                        {
                            MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver1[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            return false;
                        }
                }
                else
                {
                    return false;
                }
            }
            else if (datafromserver[0].Contains("error;3"))
            {
                DialogResult result1 = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                if (result1 == DialogResult.Yes)
                {
                    string[] datafromserver1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    Writeprotocol("MAN", "Uvolnit desku k programování ? " + datafromserver1[0], "X");
                    if (datafromserver1[0].Contains("OK"))
                    {
                    }
                    else
                    {
                        MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver1[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }

            else if (datafromserver[0].Contains("error;4"))
            {
                MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            else if (datafromserver[0].Contains("error;5"))
            {
                MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            else if (datafromserver[0].Contains("error;6"))
            {
                MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                return false;
            }
            else if (datafromserver[0].Contains("error;"))
            {
                ShowError(datafromserver[0].Replace("error;", ""));
                return false;
            }
            else if (datafromserver[0] == "OK;" + FormStart.qrcode)
            {
            }

			string errorcode = "1";
			bool Uploadresult  = UploadJLINK("U1c", "0x60000000");  // FW1c - application
            Thread.Sleep(1000);

			if (Uploadresult)
			{
				Writelog("Proběhlo nahrání FW - aplikace");
				Writeprotocol("FW", "Upload FW - aplikace", "OK");
            }
			else
			{
				Writelog("error: Nepodařilo se nahrát FW - aplikace.\n\r error code:" + errorcode + " -> Opakovat");
				node.Checked = false;
				node.BackColor = Color.Red;
				ShowError("Nepodařilo se nahrát FW - aplikace.");
				return false;
			};
			{
				// This block runs only after a successful upload, since the failure branch above
				// has already returned.
				node.Checked = false;
				node.BackColor = Color.LightGreen;
				return true;
			}

        }

		/// <summary>
		/// Looks up the firmware for the given mark, finds the first .jflash project in that
		/// firmware's folder, copies both files into a fixed local temp folder and runs the upload
		/// from those copies. It returns true only when the probe command exits with code 0, and
		/// false when the folder has no project.
		/// </summary>
		public bool UploadJLINK(string oznaceniprocesoru, string startaddress)
		{
			JLINK JLinky = new JLINK();
			JLinky.FoundFW(oznaceniprocesoru, "");
			// The project is expected in the same folder as the firmware that JLINK reports in
			// lastfirmware after FoundFW.
			string path = System.IO.Path.GetDirectoryName(JLinky.lastfirmware);
			string[] FilesInFolder = Directory.GetFiles(path, "*.jflash");
			string jflashname = "";

			if (FilesInFolder.Length == 0)
			{
				Writelog("Nebyl nalezen projekt ve složce " + path);
				return false;
			}
			else
			{
				jflashname = Path.GetFileName(FilesInFolder[0]);
				Writelog("Byl nalezen projekt." + jflashname);

				//Copy Firmware to local temp
				System.IO.File.Copy(JLinky.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(JLinky.lastfirmware), true);
				//Copy Jflash file to local temp
				System.IO.File.Copy(FilesInFolder[0], @"C:\Pracovni\AT\Tempfiles\" + jflashname, true);

				Writelog("Nahrávám FW " + JLinky.lastfirmware);
				JLinky.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(jflashname), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(JLinky.lastfirmware), startaddress);
				if (JLinky.exitcode == 0)
				{
					return true;
				}
				else
				{
					return false;
				};
			}
		}
        #endregion

        #region COMPONENTS
		/// <summary>
		/// Walks the module's component list and asks the operator to scan the board and some
		/// components. It fills DPSmainserialnumber and SPtoauthorization, and leaves the last
		/// scanned code in FormStart.qrcode.
		/// </summary>
		private void FindComponents(string moduleid)
		{
			//selecting Components from server based on moduleID
            SPtoauthorization = "";
            DPSmainserialnumber = "";

            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

			datafromserver[0] = "";

            

            foreach (string radka in datafromserver)
            {
                if (radka != "")
                {
                    rozdelenaradka = radka.Split(new char[] { ';' });
					// Column 7 gives the row kind. A "DPS" row is scanned once without any check,
					// and its code becomes the board serial.
					if (rozdelenaradka[7] == "DPS")
                    {
                        FormStart.qrcode = null;
                        FormQRCode scan = new FormQRCode("Načti " + rozdelenaradka[2]);
                        scan.ShowDialog();
                        SPtoauthorization = SPtoauthorization + "PN" + rozdelenaradka[0] + "~" + FormStart.qrcode + ";";
                        DPSmainserialnumber = FormStart.qrcode;
					}
					if (rozdelenaradka[7] == "SP")
					{
						// Only SP rows with column 6 equal to "3" are scanned. Their accepted
						// format is a regular expression fetched from the server as parameter 103
						// of that part.
						if (rozdelenaradka[6] == "3")
						{
							datafromserver2 = SERVER.SEND("skripty/param_vyrobku.php?id=" + rozdelenaradka[0] + "&id_param=103", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
							// The loop ends only on a match. A code that does not match shows a
							// message and asks for the scan again, with no way to skip it.
							while (true)
							{
								FormStart.qrcode = null;
								FormQRCode scan = new FormQRCode("Načti " + rozdelenaradka[2]);
								scan.ShowDialog();


								Regex check12 = new Regex(datafromserver2[0]);
								// The match is tested against FormStart.qrcodestring, but the
								// value appended below is FormStart.qrcode.
								Match match1 = check12.Match(FormStart.qrcodestring);

								if (match1.Success)
								{
									SPtoauthorization = SPtoauthorization + "PN" + rozdelenaradka[0] + "~" + FormStart.qrcode + ";";
									break;
								}
								else
								{
									MessageBox.Show("Načten nesprávný kód!");
								}
							}
						}

					}
                }
            };
        }
        #endregion


        #region FINALTEST

        /// <summary>
        /// Registers the flashed firmware ids to the board, then asks the server to register the
        /// product with its component serials and print its label. A failed firmware assignment
        /// only warns and writes an ERROR protocol line; only a failed product registration goes
        /// through ShowError.
        /// </summary>
        private void Mechanical(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Success means the first reply line is exactly "OK;" followed by the board serial,
            // for example "OK;A1B2C3" when that was the scanned code.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");
            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "ERROR");
            }


            datafromserver = SERVER.SEND("vyrobni_cisla/tisk_stitku_fixtura.php?type=novy_vyrobek&id_vyrobku=" + FormStart.moduleID + "&typ_tiskarny=" + FormStart.printerNAME + "&id_zamestnance=" + FormStart.UzivatelID + "&vyrobni_cisla_komponent=" + SPtoauthorization, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // The registration reply must have at least two lines, with OK in the second. A
            // one-line reply counts as failure, and its first line becomes the error text.
            if (datafromserver.Length > 1 && datafromserver[1].Contains("OK"))
            {
                Writelog(datafromserver[0]);
                Writelog(datafromserver[1]);
                Writelog("Mechanical work - completed");
                node.BackColor = Color.LightGreen;

                // A third line, when present, is also shown in large type in LbInfo above the
                // result button.
                if (datafromserver.Length == 3)
                {
                    Writelog(datafromserver[2]);
                    LbInfo.Text = datafromserver[2];
                    LbInfo.BringToFront();
                    LbInfo.Visible = true;
                }
            }
            else
            {
                ShowError(datafromserver[0]);
                node.BackColor = Color.Red;
            }


            node.Checked = false;
        }

        #endregion

        /// <summary>
        /// The operator checks the LEDs by eye. Only FormStart.returnvalue 1 passes; 3, or closing
        /// the dialog any other way, is recorded as a failure through ShowError.
        /// </summary>
        private void TestAPPRUN(TreeNode node)
        {

			using (var form = new FormWhatDoNext(
			"Kontrola blikají obě LEDky ?",
			"LED OK",
			"",
			"LED ERROR",
			"",
			Color.LightGreen,
			Color.Salmon,
			Color.Salmon,
			Color.LightGray,
			Color.LightGray,
			""))
			{
				form.ShowDialog();
			}
				

			switch (FormStart.returnvalue)
			{
				case 1:
					Writelog("APP running - leds blinking");
					Writeprotocol("APP", "APP running", "OK");
					node.BackColor = Color.LightGreen;
					break;
				case 3:
					Writelog("APP not running. - leds not blinking");
					Writeprotocol("LED", "APP not running", "ERROR");
					ShowError("APP not running");
					node.BackColor = Color.Red;
					break;
				default:
					Writelog("APP not running. - leds not blinking");
					Writeprotocol("LED", "APP not running", "ERROR");
					ShowError("APP not running");
					node.BackColor = Color.Red;
					break;

			};
		}

        /// <summary>
        /// Disposes the designer component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the step tree at the top left, the result button and info label at
        /// the top right, and the log and protocol boxes below. The tree nodes are added in the
        /// order Test reads by index, so changing their order changes which step each index runs.
        /// </summary>
        private void InitializeComponent()
        {
            TreeNode treeNode1 = new TreeNode("Upload BOOTLOADER");
            TreeNode treeNode2 = new TreeNode("Upload APP");
            TreeNode treeNode3 = new TreeNode("APP run");
            TreeNode treeNode4 = new TreeNode("Mechanical");
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormR25_SGIM));
            this.TbLog = new TextBox();
            this.treeView1 = new TreeView();
            this.TbProtokol = new TextBox();
            this.splitContainer4 = new SplitContainer();
            this.splitContainer5 = new SplitContainer();
            this.LbInfo = new Label();
            this.BtInfo = new Button();
            this.splitContainer6 = new SplitContainer();
            ((ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((ISupportInitialize)(this.splitContainer6)).BeginInit();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = DockStyle.Fill;
            this.TbLog.Location = new Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new Size(366, 213);
            this.TbLog.TabIndex = 3;
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Name = "Node0";
            treeNode1.Text = "Upload BOOTLOADER";
            treeNode2.Name = "Node2";
            treeNode2.Text = "Upload APP";
            treeNode3.Name = "Node0";
            treeNode3.Text = "APP run";
            treeNode4.Name = "Node0";
            treeNode4.Text = "Mechanical";
            this.treeView1.Nodes.AddRange(new TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4});
            this.treeView1.Scrollable = false;
            this.treeView1.Size = new Size(367, 287);
            this.treeView1.TabIndex = 0;
            // 
            // TbProtokol
            // 
            this.TbProtokol.AcceptsTab = true;
            this.TbProtokol.Dock = DockStyle.Fill;
            this.TbProtokol.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.TbProtokol.Location = new Point(0, 0);
            this.TbProtokol.Multiline = true;
            this.TbProtokol.Name = "TbProtokol";
            this.TbProtokol.Size = new Size(414, 213);
            this.TbProtokol.TabIndex = 0;
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = DockStyle.Fill;
            this.splitContainer4.Location = new Point(0, 0);
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = Orientation.Horizontal;
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
            this.splitContainer4.Panel2.Controls.Add(this.splitContainer6);
            this.splitContainer4.Size = new Size(784, 504);
            this.splitContainer4.SplitterDistance = 287;
            this.splitContainer4.TabIndex = 6;
            // 
            // splitContainer5
            // 
            this.splitContainer5.Dock = DockStyle.Fill;
            this.splitContainer5.Location = new Point(0, 0);
            this.splitContainer5.Name = "splitContainer5";
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
            this.splitContainer5.Panel2.Controls.Add(this.LbInfo);
            this.splitContainer5.Panel2.Controls.Add(this.BtInfo);
            this.splitContainer5.Size = new Size(784, 287);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
            // 
            // LbInfo
            // 
            this.LbInfo.AutoSize = true;
            this.LbInfo.Dock = DockStyle.Top;
            this.LbInfo.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(238)));
            this.LbInfo.Location = new Point(0, 0);
            this.LbInfo.Name = "LbInfo";
            this.LbInfo.Size = new Size(85, 29);
            this.LbInfo.TabIndex = 5;
            this.LbInfo.Text = "label1";
            this.LbInfo.Visible = false;
            // 
            // BtInfo
            // 
            this.BtInfo.Dock = DockStyle.Fill;
            this.BtInfo.Font = new Font("Microsoft Sans Serif", 48F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.BtInfo.Location = new Point(0, 0);
            this.BtInfo.Name = "BtInfo";
            this.BtInfo.Size = new Size(413, 287);
            this.BtInfo.TabIndex = 4;
            this.BtInfo.Text = "...";
            this.BtInfo.UseVisualStyleBackColor = true;
            this.BtInfo.Visible = false;
            // 
            // splitContainer6
            // 
            this.splitContainer6.Dock = DockStyle.Fill;
            this.splitContainer6.Location = new Point(0, 0);
            this.splitContainer6.Name = "splitContainer6";
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new Size(784, 213);
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormR25_SGIM
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormR25_SGIM";
            this.Text = "R24_SGIM";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.FormR25_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            this.splitContainer5.Panel2.PerformLayout();
            ((ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel1.PerformLayout();
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
