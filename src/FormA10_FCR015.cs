/*
 * Runs one production test cycle for a board on a fixture. Load calls Start, which loops: scan a
 * serial, connect the RIGOL_DP8xx supply over the network, open the Modbus master, wait for the
 * board to be inserted, then call Test. Test runs each still-checked tree node's step in fixed
 * order, then Evidence registers the result on the server and EndTest uploads protocol and log and
 * waits for the board to be removed. ShowError records only the first failure, sets the shared
 * error flag and unchecks every node, so later steps are skipped. All of this runs on the UI
 * thread, kept responsive only by Application.DoEvents between blocking Modbus polls and sleeps.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Threading;
using RIGOL;
using Modbus_Poll_CS;
using System.Diagnostics;

namespace AutoTester3
{
    public partial class FormA10_FCR015 : Form
    {
        #region Variables
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Supply handle: StartTestRigol connects and configures both channels, Start switches
        /// channel 1 on, and MinPowerTest reads channel 1 power through it.
        /// </summary>
        RIGOL_DP8xx RIGOLDP832A = new RIGOL_DP8xx();
        /// <summary>
        /// Modbus master shared by every step; calls address slave 0x01 or slave 0x02, and callers
        /// inspect its readerror, writeerror or modbusStatus right after a call. It is opened in
        /// Start on every pass and closed in Form_FormClosed.
        /// </summary>
        modbus MODBUS = new modbus();
        /// <summary>
        /// Server client; each SEND reply is split on CRLF or LF into lines, and each caller
        /// decides which line holds a status and which hold ';'-separated records.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// Scratch buffer for the latest server reply, overwritten by FindFWs, SetAddress,
        /// UploadParametrizace, Evidence, nahraniFinalE1 and UploadChip; each of them reads only
        /// the reply it fetched itself.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Fields of one reply line after splitting on ';', reused the same way as datafromserver.
        /// </summary>
        private string[] rozdelenaradka;

        /// <summary>
        /// Set by ShowError on the first failure and cleared at the start of Test; ShowError does
        /// nothing while it is true, Evidence registers only when it is false, and EndTest uses it
        /// to choose between beeping and mailing the log.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// One-element buffer passed by ref to every MODBUS.ReadFunction call; each read replaces
        /// values[0], so a result has to be used before the next read.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Register words that SetRTC writes to 0x31..0x34 and TestRTC compares after the power
        /// cycle, so TestRTC must run after SetRTC for the same board.
        /// </summary>
        private long RTCvalue1,RTCvalue2 ,RTCvalue3 ,RTCvalue4;

        /// <summary>
        /// Address record id sent by Evidence; it is assigned only in SetAddress, where a "false"
        /// server reply sets it back to "0".
        /// </summary>
        private string ADDRESSid = "0";
        /// <summary>
        /// Address value written to the board and printed on the pass label; "default" when the
        /// server has no address for the order line.
        /// </summary>
        private string ADDRESSvalue;
        /// <summary>
        /// Whether Evidence offers the pass-label dialog; once the operator declines it stays false
        /// for every later board handled by this form.
        /// </summary>
        private bool printlabel = true;

        /// <summary>
        /// Six-character board serial from the QR scan; it keys the server queries, the protocol
        /// and log uploads and the labels.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSname;
        /// <summary>
        /// Taken from field 5 of the last record FindFWs reads and sent with the
        /// programming-availability query.
        /// </summary>
        private string DPSID;
        private string FWfile;
        /// <summary>
        /// Set from FormStart.FW[0, 3] during final programming and sent by Evidence.
        /// </summary>
        private string FWid;
        /// <summary>
        /// Filled through ref by CH1_ReadPower; MinPowerTest reads it twice and takes the
        /// difference.
        /// </summary>
        private double power;
        /// <summary>
        /// Comma-terminated id list built by UploadChip from column 3 of FormStart.FW; Start clears
        /// it each pass.
        /// </summary>
        private string uploadedFW;
        /// <summary>
        /// Processor label passed to the RenesasE1 calls in nahraniFinalE1.
        /// </summary>
        private string PROCname = "U1";
        
        #endregion

        #region Form

        public FormA10_FCR015()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The whole test cycle, including its repeat loop, runs inside this handler; Start alone
        /// decides whether the form closes.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        #endregion
        
        #region Barcode

        /// <summary>
        /// Close handler attached to each FormBarCode opened by BarCodeReadEnd; Invoke runs
        /// BarCodeReadEnd on the thread that owns this form.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        /// <summary>
        /// Releases the Modbus master however the window is closed, whether Start closed it or the
        /// operator did.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            //odepne master
            MODBUS.Close();

        }

        /// <summary>
        /// Signature matching BarCodeReadEnd so it can be passed to Invoke.
        /// </summary>
        private delegate void BarCodeEnd();

        /// <summary>
        /// Stamps the protocol with the scanned barcode and stores it in a per-barcode text file; a
        /// barcode that is not exactly six characters reopens the scanner, and this repeats until
        /// one is.
        /// </summary>
        private void BarCodeReadEnd()
        {
            //ukonceni cteni barcode

            if (FormStart.barcode!="" & FormStart.barcode!=null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    Writelog("Serial number: " + FormStart.barcode.ToString());

                    // The header has to come before the existing protocol text, so that text is
                    // saved, the box is replaced with the header, and the saved text is appended
                    // back.
                    string protokolobsah = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tFCR015  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(protokolobsah);

                    //ulozeni protokolu a logu s barcode
                    try
                    {
                        // Newest protocol goes on top: the new text and a separator line come
                        // first, the file's old content follows, and the whole is written back
                        // over the same file.
                        string FileName = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder str = new StringBuilder();
                        using (StreamReader s = new StreamReader(FileName))
                        {
                            str.AppendLine(TbProtokol.Text);
                            str.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            str.Append(s.ReadToEnd());
                            s.Close();

                        }
                        using (StreamWriter s = new StreamWriter(FileName))
                        {
                            s.Write(str.ToString());
                        }
                    }
                    catch
                    {
                        // Reached when the file cannot be read, for example on the first scan of a
                        // serial, when StreamReader throws FileNotFoundException; a new file
                        // holding only this protocol is created.
                        string FileName = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter s = new StreamWriter(FileName);
                        s.WriteLine(TbProtokol.Text);
                        s.Close();
                    }
                }
                else
                {
                    string Mymessage = "Rescan barcode! ";
                    string myTitle = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(Mymessage, myTitle , buttons);
                    // The rescan form gets 6 and the same close handler, so every rescan goes
                    // through this length check again.
                    FormBarCode frmBarCode = new FormBarCode(6);

                    frmBarCode.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    frmBarCode.Show();
                }
            }

        }
        
        #endregion

        #region Functions

        /// <summary>
        /// Walks every pair of a FormStart.FW row and a FormStart.PROCESORTYPE row; a pair matches
        /// when FW column 1 contains PROCESORTYPE column 0 and FW column 0 contains oznaceninaDPS.
        /// For each match it asks the server whether the board may be programmed, handles the
        /// refusal codes, then invokes the method named in PROCESORTYPE column 1 through reflection
        /// and colours node by its result.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            // Set only by a successful invocation and never reset inside the loops, so after one
            // success later matching rows no longer raise the failure message at the end of their
            // pass.
            bool uloadedthisFW = false;
            //najdi procesor, podle oznaceni desky
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int x = 0; x < FormStart.PROCESORTYPE.GetLength(0); x++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[x, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string programovacifunkce = FormStart.PROCESORTYPE[x, 1];
                            Writelog("Programovací funkce: " + programovacifunkce);
                            // An empty function name means no routine is known for this processor;
                            // the operator is told to program by hand and the row counts as not
                            // uploaded.
                            if (programovacifunkce == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);

                            }
                            else
                            {
                                // Without a scanned serial nothing is sent to the server and
                                // nothing is programmed, so the row ends as not uploaded.
                                if(DPSmainserialnumber != "" & DPSmainserialnumber != null)
                                {
                                    //ZJISTI JE DPS VOLNÁ K PROGRAMOVÁNÍ
                                    bool programovat = false;

                                    // The first reply line carries the answer: the codes error;1
                                    // to error;6 are tested before the bare "error;" prefix,
                                    // because that prefix also matches every numbered code; a line
                                    // with no error prefix allows programming.
                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                    Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);

                                    if(datafromserver[0].Contains("error;1"))
                                    {
                                        MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);               
                                    }
                                    else if (datafromserver[0].Contains("error;2"))
                                    {

                                        Beep(1);
                                        FormWhatDoNext myForm = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete přeprogramovat tuto desku?", "Přeprogramovat", "", "Ne", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
                                        myForm.ShowDialog();
                                        int message;
                                        // Only returnvalue 1 asks the server to release the board;
                                        // any other answer leaves programovat false and nothing is
                                        // uploaded for this row.
                                        switch (message = FormStart.returnvalue)
                                        {
                                            case 1:
                                                {
                                                    //UVOLNIT
                                                    string[] data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                                    Writeprotocol("MAN", "Uvolnit desku k programování ? ", "?");
                                                    if (!data[0].Contains("OK") | data[0] == null)
                                                    {
                                                        MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + data[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                                    }
                                                    else
                                                    {
                                                        programovat = true;
                                                    }
                                                    break;
                                                }
                                        }                                        
                                    }
                                    else if (datafromserver[0].Contains("error;3"))
                                    {
                                        Beep(1);
                                        FormWhatDoNext myForm = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", "", "Ne", "", Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGray, Color.LightGray, "");
                                        myForm.ShowDialog();
                                        int message;
                                        switch (message = FormStart.returnvalue)
                                        {
                                            case 1:
                                                {//UVOLNIT
                                                    string[] data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                                    Writeprotocol("MAN", "Uvolnit desku k programování ? ", "?");
                                                    if (!data[0].Contains("OK") | data[0] == null)
                                                    {
                                                        MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + data[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                                    }
                                                    else
                                                    {
                                                        programovat = true;
                                                    }
                                                    break;
                                                }
                                        } 
                                        
                                    }
                                    else if (datafromserver[0].Contains("error;4"))
                                    {
                                        MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                    }
                                    else if (datafromserver[0].Contains("error;5"))
                                    {
                                        MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                    }
                                    else if (datafromserver[0].Contains("error;6"))
                                    {
                                        MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                    }
                                    else if (datafromserver[0].Contains("error;") )
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        // break leaves the inner PROCESORTYPE loop, so this row
                                        // gets neither the end-of-upload log line nor the failure
                                        // check; the outer loop continues with the next
                                        // FormStart.FW row.
                                        break;
                                    }
                                    else
                                    {
                                        //OK MŮŽEME PROGRAMOVAT
                                        programovat = true;
                                    }

                                    if (programovat)
                                    {
                                        Type thisType = this.GetType();
                                        // Type.GetMethod with only a name finds public methods
                                        // only, so the named routine must be a public instance
                                        // method of this form taking one string; its result is
                                        // cast to int and 1 counts as success.
                                        System.Reflection.MethodInfo theMethod = thisType.GetMethod(programovacifunkce);
                                        Writelog("Programovací funkce spuštěna: " + programovacifunkce);

                                        if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                        {
                                            Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                            // Example: successful rows with ids 12 and 15 leave
                                            // uploadedFW as "12,15,".
                                            uploadedFW = uploadedFW + FormStart.FW[i, 3] + ",";

                                            node.BackColor = Color.LightGreen;
                                            node.Checked = false;
                                            uloadedthisFW = true;
                                        }
                                        else
                                        {
                                            //pokud se fw bud naprogramoval spatne nebo vypadl program v pytonu kvůli uku
                                            Writeprotocol("FW", "FW: " + FormStart.FW[i, 2].ToString(), "ERROR");
                                            node.BackColor = Color.Red;
                                            node.Checked = false;
                                        }
                                    }
                                }
                            }

                            Writelog("Upload chip end.");
                            // A matching row without any success so far, whether refused by the
                            // server, declined by the operator or failed, ends in ShowError.
                            if (!uloadedthisFW)
                            {
                                ShowError("FW pro " + oznaceninaDPS + " nebylo možné nahrát!\r\nZkontrolujte dostupný FW v managementu.");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finishes one board: uploads protocol and log, writes 0 to slave 0x02 register 10 (logged
        /// as the 24 V AC supply being disconnected), beeps twice on a pass or mails the log on a
        /// failure, then waits for removal and asks the operator how to continue. The answer left
        /// in FormStart.returnvalue drives Start's loop.
        /// </summary>
        private void EndTest()
        {
            try
            {
                
                // Both uploads carry the error flag, so the server gets the board's pass or fail
                // state with each text.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol",TbProtokol.Text,error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber,"log",TbLog.Text,error);

                MODBUS.WriteFunction(0x02, 10, 0x0000, TbLog);
                Writelog("Odpojeno napájení AC 24V.");


                if (!error)
                {
                    Beep(2);

                }
                else
                {
                    // Only a failed run sends the form name and the full log by email.
                    email.SEND(this.Name, TbLog.Text);
                }


                Writelog(": Odeberte desku... \r\n");

            }
            catch (Exception ex)
            {
                // A failed upload or Modbus write only shows a message; the removal wait and the
                // final dialog still run.
                MessageBox.Show(ex.Message);
            }

                FormWhatDoNext myForm;
                // The removal prompt is non-modal so the polling loop below can keep reading the
                // fixture while the prompt is shown.
                if (error)
                {
                    myForm = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, "");
                    myForm.Show();
                }
                else
                {
                    myForm = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen, "");
                    myForm.Show();
                }

                // Removal is detected through slave 0x02 register 18: polling every 500 ms
                // continues until values[0] reaches 200 or more, the reverse of the insertion wait
                // in Start.
                MODBUS.ReadFunction(0x02, 18, TbLog, ref values);
                while (values[0] < 200)
                {
                    MODBUS.ReadFunction(0x02, 18, TbLog, ref values);
                    Application.DoEvents();
                    Thread.Sleep(500);
                }
                myForm.Close();

                // Modal; the choice is left in FormStart.returnvalue, which Start reads as soon as
                // Test returns.
                FormWhatDoNext myForm1 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                myForm1.ShowDialog();
           
    

        }

        /// <summary>
        /// Handles the first failure of a run only: while error is false it beeps three times,
        /// offers a failure label, writes the message to protocol and log, unchecks every tree node
        /// and sets error. Test runs only checked nodes, so every step after the current one is
        /// skipped; the current step finishes its own checks, but further calls here do nothing
        /// until Test clears error.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                Beep(3);
                FormWhatDoNext myForm = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                myForm.ShowDialog();
                int message;
                // Returnvalue 1 prints a failure label; 3 or any other value skips printing, and
                // the error is recorded below in every case.
                switch (message = FormStart.returnvalue)
                {
                    case 1:
                        {
                            //DATA Z CHYBY
                            chyba = chyba.PadRight(130, ' ');
                            string caption = "ERROR: ";
                            string l1 = chyba.Substring(0, 60);
                            string l2 = chyba.Substring(60, 70);
                            string uzivatel = FormStart.uzivatelJmeno;
                            string date = DateTime.Now.ToString();
                            string line1 = DPSmainserialnumber;
                            string line2 = DPSmainserialnumber;
                            string line3 = "ERROR";
                            string pocettisku = "1";
                            string tiskarna = FormStart.printerNAME;

                            PrintLabelviamng print = new PrintLabelviamng();
                            print.Print(caption, l1, l2, uzivatel, date, line1, line2, line3, pocettisku, tiskarna);
                            break;
                        }

                    case 3:
                        {
                            break;
                        }
                }

                // The protocol and log receive the padded text, at least 130 characters long, so
                // this protocol row is longer than the 60-character column and gets no further
                // padding.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }

                error = true;
            }
        }

        private bool FindFWs(string moduleid)
        {

            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Any reply of two or more lines passes, even a header followed by one empty line,
            // which leaves FormStart.FW with a single row of nulls.
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";

                int i = 0;
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(new char[] { ';' });
                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];
                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        Writelog("Nalezený FW #" + i.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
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

        /// <summary>
        /// Writes 0 to slave 0x02 registers 24 and 25, in that order.
        /// </summary>
        private void ReadSettings()
        {
            MODBUS.WriteFunction(0x02, 24, 0, TbLog);
            MODBUS.WriteFunction(0x02, 25, 0, TbLog);
        }
        
        /// <summary>
        /// Runs the board loop: each pass resets the tree, scans a serial, connects the supply and
        /// Modbus, waits for insertion and calls Test, then repeats or closes according to
        /// FormStart.returnvalue. A failed supply connection and an invalid serial both restart the
        /// pass through the again label and share the counter opakovani, which is declared once for
        /// the whole call.
        /// </summary>
        private void Start()
        {
            int opakovani = 0;
            try
            {

                // Window caption becomes the module name held in FormStart.
                Text = FormStart.moduleNAME;

                //zobraz obrazek
                findpic.FIND("automat", splitContainer5.Panel2, Name);

                //zacatek
                again:
                uploadedFW = "";
                // FormStart.work is cleared on every pass and set only on the closing paths below.
                FormStart.work = "";

                //logy
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                //ODŠKRTNI VŠECHNY TEST

                foreach (TreeNode node in treeView1.Nodes)
                {
                    // Every step is re-enabled and reset to gray each pass, because each step
                    // unchecks its own node and ShowError unchecks all of them.
                    node.Checked = true;
                    node.BackColor = Color.LightGray;

                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                //NAČTI DPS
                FormStart.qrcode = null;
                // FormStart.qrcode is nulled first, so a scan dialog that sets nothing leaves null
                // rather than the previous board's serial; Vhodnadeska and nahraniFinalE1 read
                // FormStart.qrcode while other steps use DPSmainserialnumber, and both hold the
                // same value after the next line.
                FormQRCode frmQRCode = new FormQRCode("Načti DPS");
                frmQRCode.ShowDialog();

                DPSmainserialnumber = FormStart.qrcode;
                // The ?? keeps the log line working when the scan is null; PadLeft shows "4321" as
                // "004321" here, while the check below still rejects it for not being six
                // characters.
                Writeprotocol("AUT", "Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");

                //ukonci qbp
                KillProcess killqbp = new KillProcess("qbp");
                //PŘIPOJ ZDROJ
                if (!StartTestRigol())
                {
                    // The first and second failures restart the pass and the third closes the
                    // form: opakovani goes 0 to 1, then 1 to 2, and the test 2 < 2 fails.
                    if (opakovani < 2)
                    {
                        opakovani++;
                        goto again;
                    }

                    this.Close();
                    return;
                }

                // Channel 1 is set to 24 V and 1 A and switched on, followed by one second of
                // waiting before Modbus traffic starts.
                RIGOLDP832A.CH1_SetVoltage(24);
                RIGOLDP832A.CH1_SetCurrent(1);
                RIGOLDP832A.CH1_Set_ON();
                Thread.Sleep(1000);

                //PŘIPOJ MODBUS
                MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);

                // Runs right after the port opens with the COM port and baud rate from settings, 8
                // data bits, no parity and one stop bit; this masked write to slave 0x02 register
                // 10 uses mask 0xEFFF and value 0 and happens before the serial is validated.
                MODBUS.MaskWriteFunction(0x02, 10, 0xEFFF, 0x0000, TbLog);

                //overeni zda neni spatne nacteno 
                if ((DPSmainserialnumber == "" || DPSmainserialnumber == null) || DPSmainserialnumber == "000000" || DPSmainserialnumber.Length != 6)
                {
                        // Same retry rule as the supply: an empty scan, "000000" or "12345"
                        // restarts the pass, and once two retries are used up the form closes.
                        if (opakovani < 2)
                        {
                            opakovani++;
                            goto again;
                        }                        
                    
                    this.Close();
                    return;
                }
                else
                {
                    //NAČTI DESKU DO KAZETY
                    FormWhatDoNext myFormDPSKAZETAIN = new FormWhatDoNext("Vložte DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                    // Shown non-modal so the loops below can keep polling slave 0x02 register 18
                    // while the prompt is up.
                    myFormDPSKAZETAIN.Show();
                    MODBUS.ReadFunction(0x02, 18, TbLog, ref values);
                    // First waits until a read succeeds at all, then until values[0] drops to 200
                    // or below, polling every 500 ms; neither loop has a time limit.
                    while (MODBUS.readerror == true)
                    {
                        MODBUS.ReadFunction(0x02, 18, TbLog, ref values);
                        Application.DoEvents();
                        Thread.Sleep(500);

                    }
                    while (values[0] > 200)
                    {
                        MODBUS.ReadFunction(0x02, 18, TbLog, ref values);
                        Application.DoEvents();
                        Thread.Sleep(500);
                    }
                    myFormDPSKAZETAIN.Close();

                    // Reached only with a valid serial; Test normally ends in EndTest, whose last
                    // dialog sets FormStart.returnvalue.
                    Test();
                }

                // 1 repeats the whole pass from the serial scan, 2 closes with work set to
                // "mechanical", 3 closes with work empty, and 4 clears work and lets Start return
                // with the form still open.
                if (FormStart.returnvalue == 1)
                    goto again;

                if (FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical";
                    this.Close();
                }

                if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    this.Close();
                }
                
                if(FormStart.returnvalue ==4)
                {
                    FormStart.work = "";
                }

            }
            catch (Exception ex)
            {
                // Any exception from the cycle, including Modbus, server or file errors thrown
                // inside Test, ends Start here with only a log entry: EndTest is not reached and
                // the form stays open.
                Writelog(ex.ToString());

            }
        }

        /// <summary>
        /// Runs the checked steps in node order 0..9, then always calls Evidence and EndTest. A
        /// step runs only if its node is still checked, so nodes the operator unchecked and nodes
        /// cleared by ShowError after an earlier failure are both skipped; each step unchecks its
        /// own node and colours it green or red.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            //start
            treeView1.SelectedNode = null;
            // Clearing error here lets ShowError act again for this board, so a failure on the
            // previous board does not carry over.
            error = false;

            // The returned bool is not kept; only a ShowError raised inside Vhodnadeska affects
            // the run.
            Vhodnadeska(FormStart.moduleID);

            if (treeView1.Nodes[00].Checked)//MinPower
            {
                MinPowerTest(treeView1.Nodes[00]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[01].Checked)//UPLOAD E1
            {
                // nahraniFinalE1 returns false when FindFWs fails or the server answer or operator
                // stops programming; a failed upload attempt is already reported through ShowError
                // inside it and still returns true.
                if(!nahraniFinalE1(treeView1.Nodes[1])) ShowError("Nahrání finálního FW se nezdařilo");
                Application.DoEvents();
            }

            if (treeView1.Nodes[02].Checked)//DI
            {
                TestDI(treeView1.Nodes[2]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[03].Checked)//DO
            {
                TestDO(treeView1.Nodes[3]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[04].Checked)//AO
            {
                TestAO(treeView1.Nodes[4]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[05].Checked)//UC
            {
                TestUC(treeView1.Nodes[5]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[06].Checked)//LED
            {
                TestLED(treeView1.Nodes[6]);
                Application.DoEvents();
            }

             if (treeView1.Nodes[7].Checked)//SET RTC
            {
                // SetRTC writes the clock and removes power, then TestRTC restores power and
                // checks the registers, so the two always run together under one node.
                SetRTC();
                TestRTC(treeView1.Nodes[7]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[8].Checked)//UPLOAD REG
            {
                UploadParametrizace(treeView1.Nodes[8]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[9].Checked)//SET ADDRESS
            {
                SetAddress(treeView1.Nodes[9]);
                Application.DoEvents();
            }


            // Evidence is called even after a failure, but it checks error itself and does nothing
            // then.
            Evidence(FormStart.moduleID);
            Application.DoEvents();

            EndTest();
            Application.DoEvents();
        }

        /// <summary>
        /// Connects to the supply at the address from setting RigolDP832AIP on port 5555 and
        /// accepts it only if the identification string contains the expected model text; both
        /// channels are then switched off and set to 1 A and 24 V, with 100 ms between commands.
        /// Any exception, including Contains on a null identification string, shows a message and
        /// returns false.
        /// </summary>
        private bool StartTestRigol()
        {
            try
            {
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555 , null);
                String ID = null;
                RIGOLDP832A.GetIDN(out ID);
                if (ID.Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    Writelog("Power source RigolDP832 connected!");
                    RIGOLDP832A.CH1_Set_OFF();
                    Thread.Sleep(100);
                    RIGOLDP832A.CH1_SetCurrent(1);
                    Thread.Sleep(100);
                    RIGOLDP832A.CH1_SetVoltage(24);
                    Thread.Sleep(100);
                    RIGOLDP832A.CH2_Set_OFF();
                    Thread.Sleep(100);
                    RIGOLDP832A.CH2_SetCurrent(1);
                    Thread.Sleep(100);
                    RIGOLDP832A.CH2_SetVoltage(24);
                    Thread.Sleep(100);
                    return true;
                }
                else
                {
                    MessageBox.Show("Power source RigolDP832 not connected!\r\n");
                    return false;
                }

            }
            catch
            {
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
                return false;

            }

        }

        /// <summary>
        /// Handler for PictureBox senders: opens the file at ImageLocation with its default
        /// program; a sender of any other type is ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            //otevre fotku pokud je namestnana do PictureBoxu
            PictureBox mypicbox = sender as PictureBox;
            if (mypicbox != null)
            {
                Process.Start(mypicbox.ImageLocation);
            }
        }

        /// <summary>
        /// Appends a timestamped line to TbLog and pumps the message queue so the text appears
        /// during the long blocking steps; this also lets other UI events run in the middle of a
        /// step.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Formats one protocol row: "fce: message" is padded with spaces to 60 characters and
        /// followed by the status between bars. "DI1 ON: Test" is 12 characters, so 48 spaces are
        /// added before "|OK|"; text longer than 60 characters makes pocet negative and is neither
        /// padded nor cut.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            string Line;
            string radka;

            Line = fce + ": " + message;
            int pocet = 60 - Line.Length;
            radka = Line;
            for (int i = 0; i < pocet; i++)
            {
                radka = radka + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + radka + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Measures the extra power drawn on channel 1 when 0x00C0 is written to slave 0x02
        /// register 10: power is read after 1 s, the write is made, and after 2 s power is read
        /// again. The difference must lie strictly between 1 and 3 W, so 0.4 W before and 2.1 W
        /// after gives 1.7 W and passes. Ends with a 3 s wait.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            Thread.Sleep(1000);
            RIGOLDP832A.CH1_ReadPower(ref power);
            double powerbeforerelayON = power;
            MODBUS.WriteFunction(0x02, 10, 0x00C0, TbLog);
            Thread.Sleep(2000);
            RIGOLDP832A.CH1_ReadPower(ref power);
            double usedpower = power - powerbeforerelayON;
            if (usedpower > 1 & usedpower < 3)
            {
                // The value is shown as its first three characters: 1.7123 gives "1.7", and 2
                // becomes "2  " through PadRight(3), so Substring(0, 3) never runs past the end.
                Writelog("Min power(24V DC):  " + usedpower.ToString().PadRight(3).Substring(0, 3) + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + usedpower.ToString().PadRight(3).Substring(0, 3) + "W", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writelog("Min power(24V DC):  " + usedpower.ToString().PadRight(3).Substring(0, 3) + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + usedpower.ToString().PadRight(3).Substring(0, 3) + "W", "ERROR");
                ShowError("Min power (24V DC):  " + usedpower.ToString().PadRight(3).Substring(0, 3) + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }

            Writelog("Wait for start module...");
            Thread.Sleep(3000);
        }

        /// <summary>
        /// Makes two masked writes to slave 0x02 register 10 (mask 0x0001 value 0x0001, then mask
        /// 0x0003 value 0x0002), waiting 2 s after each before reading slave 0x01 register 7. After
        /// the first write bit 0x0100 must be set and bit 0x0200 clear, after the second the
        /// reverse. Failures turn the node red and go through ShowError; the method returns true
        /// either way.
        /// </summary>
        private bool TestDI(TreeNode node)
        {
            node.BackColor = Color.LightGreen;


            MODBUS.MaskWriteFunction(0x02, 10, 0x0001, 0x0001, TbLog);
            //kontrola
            Thread.Sleep(2000);
            MODBUS.ReadFunction(0x01, 0x0007, TbLog, ref values);

            // Each check stands alone, so a failed DI1 check still logs the DI2 result; only the
            // first ShowError of the run prompts the operator.
            if ((values[0] & 0x0100) > 0) { Writelog("DI1 ON - Test OK"); Writeprotocol("DI1 ON", "Test", "OK"); }
            else { Writelog("DI1 ON - Test ERROR"); Writeprotocol("DI1 ON", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI1 ON ERROR"); }
            if ((values[0] & 0x0200) == 0) { Writelog("DI2 OFF - Test OK"); Writeprotocol("DI2 OFF", "Test", "OK"); }
            else { Writelog("DI2 OFF - Test ERROR"); Writeprotocol("DI2 OFF", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI2 OFF ERROR"); }



            MODBUS.MaskWriteFunction(0x02, 10, 0x0003, 0x0002, TbLog);
            //kontrola
            Thread.Sleep(2000);
            MODBUS.ReadFunction(0x01, 0x0007, TbLog, ref values);

            if ((values[0] & 0x0100) == 0) { Writelog("DI1 OFF - Test OK"); Writeprotocol("DI1 OFF", "Test", "OK"); }
            else { Writelog("DI1 OFF - Test ERROR"); Writeprotocol("DI1 OFF", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI1 OFF ERROR"); }
            if ((values[0] & 0x0200) > 0) { Writelog("DI2 ON - Test OK"); Writeprotocol("DI2 ON", "Test", "OK"); }
            else { Writelog("DI2 ON - Test ERROR"); Writeprotocol("DI2 ON", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI2 ON ERROR"); }

            // Mask 0x0003 with value 0 is written last, 2 s before returning.
            MODBUS.MaskWriteFunction(0x02, 10, 0x0003, 0x0000, TbLog);
            Thread.Sleep(2000);
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Puts slave 0x01 through three states and, 5 s after each, reads slave 0x02 registers
        /// 0x12, 0x13 and 0x14. Above 9850 counts as on; off means below 130 or 150 for 0x12 and
        /// 0x13, depending on the check, and below 3099 for 0x14 in the first two states. Expected:
        /// only 0x12 on in the first state, only 0x13 in the second, only 0x14 in the third.
        /// Returns true however many checks fail, each failure going through ShowError.
        /// </summary>
        private bool TestAO(TreeNode node)
        {
            node.BackColor = Color.LightGreen;

            //heaton
            MODBUS.MaskWriteFunction(0x01, 0x000A, 0x000F, 0x0007, TbLog);
            Thread.Sleep(500);
            //nahrani hodnoty do peci 
            MODBUS.MaskWriteFunction(0x01, 0x000B, 0x00FF, 100, TbLog);
            // Each state writes three byte fields: the low byte of register 0x0B (mask 0x00FF),
            // its high byte and the high byte of register 0x0A (mask 0xFF00). 0x6400 is 100
            // shifted into the upper byte (100 × 256 = 25600), so each state places 100 in exactly
            // one field and 0 in the other two.
            MODBUS.MaskWriteFunction(0x01, 0x000B, 0xFF00, 0x0000, TbLog);
            MODBUS.MaskWriteFunction(0x01, 0x000A, 0xFF00, 0x0000, TbLog);
            // The 5 s wait comes before every group of three read-backs.
            Thread.Sleep(5000);
            //kontrola
            MODBUS.ReadFunction(0x02, 0x12, TbLog, ref values);
            if (values[0] > 9850) { Writelog("AO HEAT ON - Test OK"); Writeprotocol("AO HEAT ON", "Test", "OK"); }
            else { Writelog("AO HEAT ON - Test ERROR " + values[0].ToString()); Writeprotocol("AO HEAT ON", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST AO HEAT ON ERROR"); }

            MODBUS.ReadFunction(0x02, 0x13, TbLog, ref values);
            if (values[0] < 130) { Writelog("AO COOL OFF- Test OK"); Writeprotocol("AO COOL OFF", "Test", "OK"); }
            else { Writelog("AO COOL OFF - Test ERROR " + values[0].ToString()); Writeprotocol("AO COOL OFF", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST AO COOL OFF ERROR"); }

            MODBUS.ReadFunction(0x02, 0x14, TbLog, ref values);
            if (values[0] < 3099) { Writelog("AO FAN OFF- Test OK"); Writeprotocol("AO FAN OFF", "Test", "OK"); }
            else { Writelog("AO FAN OFF - Test ERROR " + values[0].ToString()); Writeprotocol("AO FAN OFF", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST AO FAN OFF ERROR"); }



            //heatoff
            MODBUS.MaskWriteFunction(0x01, 0x000B, 0x00FF, 0x0000, TbLog);
            MODBUS.MaskWriteFunction(0x01, 0x000B, 0xFF00, 0x6400, TbLog);
            MODBUS.MaskWriteFunction(0x01, 0x000A, 0xFF00, 0x0000, TbLog);
            Thread.Sleep(5000);

            //kontrola
            MODBUS.ReadFunction(0x02, 0x12, TbLog, ref values);
            if (values[0] < 150) { Writelog("AO HEAT OFF - Test OK"); Writeprotocol("AO HEAT OFF", "Test", "OK"); }
            else { Writelog("AO HEAT OFF - Test ERROR " + values[0].ToString()); Writeprotocol("AO HEAT OFF", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST AO HEAT OFF ERROR"); }

            MODBUS.ReadFunction(0x02, 0x13, TbLog, ref values);
            if (values[0] > 9850) { Writelog("AO COOL ON- Test OK"); Writeprotocol("AO COOL ON", "Test", "OK"); }
            else { Writelog("AO COOL ON - Test ERROR " + values[0].ToString()); Writeprotocol("AO COOL ON", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST AO COOL ON ERROR"); }

            MODBUS.ReadFunction(0x02, 0x14, TbLog, ref values);
            if (values[0] < 3099) { Writelog("AO FAN OFF- Test OK"); Writeprotocol("AO FAN OFF", "Test", "OK"); }
            else { Writelog("AO FAN OFF - Test ERROR " + values[0].ToString()); Writeprotocol("AO FAN OFF", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST AO FAN OFF ERROR"); }



            //coolon
            MODBUS.MaskWriteFunction(0x01, 0x000B, 0x00FF, 0x0000, TbLog);
            MODBUS.MaskWriteFunction(0x01, 0x000B, 0xFF00, 0x0000, TbLog);
            MODBUS.MaskWriteFunction(0x01, 0x000A, 0xFF00, 0x6400, TbLog);
            Thread.Sleep(5000);
            //kontrola
            MODBUS.ReadFunction(0x02, 0x12, TbLog, ref values);
            if (values[0] < 150) { Writelog("AO HEAT OFF - Test OK"); Writeprotocol("AO HEAT OFF", "Test", "OK"); }
            else { Writelog("AO HEAT OFF - Test ERROR " + values[0].ToString()); Writeprotocol("AO HEAT OFF", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST AO HEAT OFF ERROR"); }

            MODBUS.ReadFunction(0x02, 0x13, TbLog, ref values);
            if (values[0] < 150) { Writelog("AO COOL OFF - Test OK"); Writeprotocol("AO COOL OFF", "Test", "OK"); }
            else { Writelog("AO COOL OFF - Test ERROR " + values[0].ToString()); Writeprotocol("AO COOL OFF", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST AO COOL OFF ERROR"); }

            MODBUS.ReadFunction(0x02, 0x14, TbLog, ref values);
            if (values[0] > 9850) { Writelog("AO FAN ON- Test OK"); Writeprotocol("AO FAN ON", "Test", "OK"); }
            else { Writelog("AO FAN ON - Test ERROR " + values[0].ToString()); Writeprotocol("AO FAN ON", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST AO FAN ON ERROR"); }


            node.Checked = false;
            return true;
        }

        /// <summary>
        /// After a masked write of 0x001F under mask 0x00FF to slave 0x01 register 0x0A, writes 100
        /// to register 0x1E and expects bit 0x0001 of slave 0x02 register 0x11 after 3 s, then
        /// writes 0x6400 (100 in the upper byte) and expects bit 0x0002. Each state checks only the
        /// bit it expects set; returns true regardless, with failures going through ShowError.
        /// </summary>
        private bool TestDO(TreeNode node)
        {
            node.BackColor = Color.LightGreen;

            MODBUS.MaskWriteFunction(0x01, 0x000A, 0x00FF, 0x001F, TbLog);
            MODBUS.WriteFunction(0x01, 0x001E, 100, TbLog);
            Thread.Sleep(3000);
            MODBUS.ReadFunction(0x02, 0x11, TbLog, ref values);
            if ((values[0] & 0x0001) > 0) { Writelog("DO HEAT ON- Test OK"); Writeprotocol("DO HEAT ON", "Test", "OK"); }
            else { Writelog("DO HEAT ON - Test ERROR"); Writeprotocol("DO HEAT ON", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DO HEAT ON ERROR"); }


            MODBUS.WriteFunction(0x01, 0x001E, 0x6400, TbLog);
            Thread.Sleep(3000);
            MODBUS.ReadFunction(0x02, 0x11, TbLog, ref values);
            if ((values[0] & 0x0002) > 0) { Writelog("DO COOL ON- Test OK"); Writeprotocol("DO COOL ON", "Test", "OK"); }
            else { Writelog("DO COOL ON- Test ERROR"); Writeprotocol("DO COOL ON", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DO COOL ON ERROR"); }
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// The result depends only on whether reading slave 0x01 register 21 set readerror, not on
        /// the value; MCU_temperature is the raw value divided by 100, so 2534 gives 25.34.
        /// </summary>
        private void TestUC(TreeNode node)
        {
            MODBUS.ReadFunction(0x01, 21, TbLog, ref values);
            double MCU_uC = values[0];
            double MCU_temperature = MCU_uC / 100;

            if (!MODBUS.readerror)
            {
                Writelog("Test UC - communication - OK");
                Writeprotocol("UC", "UC - communication" , "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test UC - communication - ERROR");
                Writeprotocol("UC", "UC - communication", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Test UC - communication - ERROR");
            }

            node.Checked = false;
        }

        /// <summary>
        /// Asks the operator to judge the LEDs in a non-modal form and waits for the answer.
        /// FormStart.returnvalue is zeroed first so an answer left by an earlier dialog cannot end
        /// the loop, then polled every 500 ms with a read of slave 0x01 register 21 on each round.
        /// 1 passes and 3 fails; any other non-zero value only unchecks the node and leaves its
        /// colour unchanged.
        /// </summary>
        private void TestLED(TreeNode node)
        {
            FormStart.returnvalue = 0;

            Beep(1);

            FormWhatDoNext myForm = new FormWhatDoNext("Zkontrolujte 3x LED. \r\n Zelená - svítí\r\n Červená - bliká \r\nČervená - bliká \r\n", "LED - OK", "", "LED - ERROR", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
            myForm.Show();
            while (FormStart.returnvalue == 0)
            {
                //cekani na uzivatele
                MODBUS.ReadFunction(0x01, 21, TbLog, ref values);
                Thread.Sleep(500);
                Application.DoEvents();
            }

            int message;
            switch (message = FormStart.returnvalue)
            {
                case 1:
                    {
                        //OK
                        Writelog("TestLED - OK");
                        Writeprotocol("LED", "TestLED", "OK");
                        node.BackColor = Color.LightGreen;
                        break;
                    }
                case 3:
                    {
                        //ERROR
                        Writelog("TestLED - ERROR");
                        Writeprotocol("LED", "TestLED", "ERROR");
                        node.BackColor = Color.Red;
                        ShowError("TestLED - ERROR");
                        break;
                    }
            }
            node.Checked = false;
        }

        /// <summary>
        /// Divides slave 0x02 register 21 by 1000 to get volts and passes strictly between 3.1 and
        /// 3.5 V: 3300 becomes 3.30 and passes, 3500 becomes 3.50 and fails.
        /// </summary>
        private void TestBattery(TreeNode node)
        {
            node.BackColor = Color.LightGray;

            MODBUS.ReadFunction(0x02, 21, TbLog, ref values);
            double Battery_voltage = values[0];
            Battery_voltage = Battery_voltage / 1000;
            if (Battery_voltage < 3.5 & Battery_voltage > 3.1)
            {
                Writelog("Test battery voltage: " + Battery_voltage.ToString("0.00") + "V - OK");
                Writeprotocol("BATT", "Test battery voltage: " + Battery_voltage.ToString("0.00") + "V", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                // The log line uses format "00.00", so 2900 shows as "02.90" there but as "2.90"
                // in the protocol and the error text.
                Writelog("Test battery voltage: " + Battery_voltage.ToString("00.00") + "V - ERROR");
                Writeprotocol("BATT", "Test battery voltage: " + Battery_voltage.ToString("0.00") + "V", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Test Battery voltage: " + Battery_voltage.ToString("0.00") + "V - ERROR");
            }
            node.Checked = false;
        }

        /// <summary>
        /// Writes the PC clock into slave 0x01 registers 0x31..0x34 as packed decimal digits, one
        /// nibble per digit, with a masked write of 0x0001 to register 3 before each one and 500 ms
        /// pauses. It then reads the four registers back for the protocol and log, writes 0 to
        /// slave 0x02 register 0x0A (logged as power disconnected) and waits 5 s. TestRTC compares
        /// against the RTCvalue fields set here.
        /// </summary>
        private void SetRTC()
        {
            // Weekday index 1..7 from Monday to Sunday, compared by the enum names, which are
            // English regardless of culture; one branch matches every day, so the initial 1 is
            // always replaced.
            int i = 1;
            //získat aktuální den
            if (DateTime.Now.DayOfWeek.ToString() == "Monday") i = 1;
            else if (DateTime.Now.DayOfWeek.ToString() == "Tuesday") i = 2;
            else if (DateTime.Now.DayOfWeek.ToString() == "Wednesday") i = 3;
            else if (DateTime.Now.DayOfWeek.ToString() == "Thursday") i = 4;
            else if (DateTime.Now.DayOfWeek.ToString() == "Friday") i = 5;
            else if (DateTime.Now.DayOfWeek.ToString() == "Saturday") i = 6;
            else if (DateTime.Now.DayOfWeek.ToString() == "Sunday") i = 7;

            // Minute digits go to the upper byte and the low byte stays 0: minute 37 gives (3 <<
            // 12) | (7 << 8) = 0x3700.
            RTCvalue1 = ((UInt32)(DateTime.Now.Minute / 10) << 12) | ((UInt32)(DateTime.Now.Minute % 10) << 8);
            MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog);
            Thread.Sleep(500);
            MODBUS.WriteFunction(0x01, 0x0031, (ushort)RTCvalue1, TbLog);
            Thread.Sleep(500);
            // Weekday in bits 8..11 and hour digits in the low byte: Wednesday (3) at hour 14
            // gives 0x0300 | 0x0010 | 0x0004 = 0x0314.
            RTCvalue2 = ((UInt32)i << 8) | ((UInt32)(DateTime.Now.Hour / 10) << 4) | (UInt32)(DateTime.Now.Hour % 10);
            MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog);
            Thread.Sleep(500);
            MODBUS.WriteFunction(0x01, 0x0032, (ushort)RTCvalue2, TbLog);
            Thread.Sleep(500);
            // Month tens and units go to nibbles 3 and 2, day tens and units to nibbles 1 and 0,
            // the same packing as the other registers.
            RTCvalue3 = ((UInt32)(DateTime.Now.Month / 10) << 12) | ((UInt32)(DateTime.Now.Month % 10) << 8) | ((UInt32)(DateTime.Now.Day / 10) << 4) | (UInt32)(DateTime.Now.Day % 10);
            MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog);
            Thread.Sleep(500);
            MODBUS.WriteFunction(0x01, 0x0033, (ushort)RTCvalue3, TbLog);
            Thread.Sleep(500);
            // Only the two digits past 2000 are stored: an offset of 31 gives (3 << 4) | 1 = 0x31.
            RTCvalue4 = ((UInt32)((DateTime.Now.Year - 2000) / 10) << 4) | (UInt32)((DateTime.Now.Year - 2000) % 10);
            MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog);
            Thread.Sleep(500);
            MODBUS.WriteFunction(0x01, 0x0034, (ushort)RTCvalue4, TbLog);
            Thread.Sleep(500);
            treeView1.Nodes[1].BackColor = Color.LightGreen;
            treeView1.Refresh();

            String sekundy;
            String hodiny;
            String den = "";

            // Each byte is decoded as two digits, low nibble plus ten times the high nibble, so
            // 0x37 gives 7 + 3 × 10 = 37. Register 0x31's low byte fills sekundy and its high byte
            // hodiny; register 0x32's low byte fills minuty and bits 8..15 give the weekday
            // number.
            MODBUS.ReadFunction(0x01, 0x31, TbLog, ref values);
            double pomS = (double)((values[0] & 0x000F) + (((values[0] & 0x00F0) >> 4) * 10));
            sekundy = pomS.ToString().PadLeft(2, '0');
            double pomH = (double)(((values[0] & 0x0F00) >> 8) + (((values[0] & 0xF000) >> 12) * 10));
            hodiny = pomH.ToString().PadLeft(2, '0');

            MODBUS.ReadFunction(0x01, 0x32, TbLog, ref values);
            double pomMi = (double)((values[0] & 0x000F) + (((values[0] & 0x00F0) >> 4) * 10));
            string minuty = pomMi.ToString().PadLeft(2, '0');
            double pomD = (double)(((values[0] & 0x0F00) >> 8) + (((values[0] & 0xF000) >> 12) * 10));

            MODBUS.ReadFunction(0x01, 0x33, TbLog, ref values);
            double datumD = (double)((values[0] & 0x000F) + (((values[0] & 0x00F0) >> 4) * 10));
            double datumM = (double)(((values[0] & 0x0F00) >> 8) + (((values[0] & 0xF000) >> 12) * 10));

            MODBUS.ReadFunction(0x01, 0x34, TbLog, ref values);
            double datumR = (double)((values[0] & 0x000F) + (((values[0] & 0x00F0) >> 4) * 10));

            if (pomD == 1) den = "Monday";
            else if (pomD == 2) den = "Tuesday";
            else if (pomD == 3) den = "Wednesday";
            else if (pomD == 4) den = "Thursday";
            else if (pomD == 5) den = "Friday";
            else if (pomD == 6) den = "Saturday";
            else if (pomD == 7) den = "Sunday";


            Writeprotocol("SET RTC", Convert.ToString(minuty + ":" + hodiny + ":" + sekundy + " " + den + " ") + Convert.ToString(datumD.ToString() + "." + datumM.ToString() + ".") + Convert.ToString(2000 + datumR), "OK");
            Writelog("SET RTC:" + Convert.ToString(minuty + ":" + hodiny + ":" + sekundy + " " + den + " ") + Convert.ToString(datumD.ToString() + "." + datumM.ToString() + ".") + Convert.ToString(2000 + datumR));

            // Writing 0 to slave 0x02 register 0x0A is logged as power disconnected; the 5 s sleep
            // keeps it that way until TestRTC writes 0x0080 to the same register.
            MODBUS.WriteFunction(0x02, 0x0A, 0x0000, TbLog);
            Writelog("Odpojeno napájení.");

            Thread.Sleep(5000);   //vypnuti na 5vtekund
        }

        /// <summary>
        /// Writes 0x0080 to slave 0x02 register 0x0A (logged as 24 V AC connected), waits 4 s,
        /// reads slave 0x01 registers 0x31..0x34 and compares them with the words SetRTC wrote.
        /// Registers 0x32..0x34 must match exactly and the upper byte of 0x31 must match, while the
        /// low byte of 0x31, decoded as two digits, must be between 8 and 17.
        /// </summary>
        private void TestRTC(TreeNode node)
        {
            MODBUS.WriteFunction(0x02, 0x0A, 0x0080, TbLog);
            Writelog("Připojeno AC 24V");
            Thread.Sleep(4000);

            MODBUS.ReadFunction(0x01, 0x31, TbLog, ref values);
            UInt16 datum1 = values[0];
            MODBUS.ReadFunction(0x01, 0x32, TbLog, ref values);
            UInt16 datum2 = values[0];
            MODBUS.ReadFunction(0x01, 0x33, TbLog, ref values);
            UInt16 datum3 = values[0];
            MODBUS.ReadFunction(0x01, 0x34, TbLog, ref values);
            UInt16 datum4 = values[0];

            string hodiny = "", minuty = "", den = "";
            // Same two-digit decoding as SetRTC; here hodiny comes from the low byte of 0x31,
            // minuty from its high byte, sekundy from the low byte of 0x32, and the weekday from
            // bits 8..15 of 0x32.
            double pomS = (double)((datum1 & 0x000F) + (((datum1 & 0x00F0) >> 4) * 10));
            hodiny = String.Format("%02d", pomS);
            hodiny = pomS.ToString().PadLeft(2, '0');
            minuty = ((int)(((datum1 & 0x0F00) >> 8) + (((datum1 & 0xF000) >> 12) * 10))).ToString().PadLeft(2, '0');
            String sekundy = ((int)((datum2 & 0x000F) + (((datum2 & 0x00F0) >> 4) * 10))).ToString().PadLeft(2, '0');
            double pomD = ((datum2 & 0x0F00) >> 8) + (((datum2 & 0xF000) >> 12) * 10);

            double pomDD = (double)((datum3 & 0x000F) + (((datum3 & 0x00F0) >> 4) * 10));
            double pomMi = ((datum3 & 0x0F00) >> 8) + (((datum3 & 0xF000) >> 12) * 10);
            double pomDR = (double)((datum4 & 0x000F) + (((datum4 & 0x00F0) >> 4) * 10));

            if (pomD == 1) den = "Monday";
            else if (pomD == 2) den = "Tuesday";
            else if (pomD == 3) den = "Wednesday";
            else if (pomD == 4) den = "Thursday";
            else if (pomD == 5) den = "Friday";
            else if (pomD == 6) den = "Saturday";
            else if (pomD == 7) den = "Sunday";


            // RTCvalue1 has no bits in its low byte, so its decoded part is 0 and timetest is
            // simply the decoded low byte of register 0x31: 0x3712 gives 12 and passes, 0x3705
            // gives 5 and fails.
            int timetest = (int)pomS - (int)((RTCvalue1 & 0x000F) + (((RTCvalue1 & 0x00F0) >> 4) * 10));

            // Exact equality on 0x32..0x34 means that a change of hour, weekday, day, month or
            // year between the write and this read makes the test fail.
            if (timetest > 7 & timetest < 18 & ((datum1 & 0xFF00) == (RTCvalue1 & 0xFF00)) & datum2 == RTCvalue2 & datum3 == RTCvalue3 & datum4 == RTCvalue4)
            {
                Writelog("Test RTC " + Convert.ToString(sekundy + ":" + minuty + ":" + hodiny + " " + den + " ") + Convert.ToString(pomDD.ToString() + "." + pomMi.ToString() + ".") + Convert.ToString(2000 + pomDR) + "| OK |");
                Writeprotocol("RTC", Convert.ToString(sekundy + ":" + minuty + ":" + hodiny + " " + den + " ") + Convert.ToString(pomDD.ToString() + "." + pomMi.ToString() + ".") + Convert.ToString(2000 + pomDR), "OK");
                node.BackColor = Color.LightGreen;
                treeView1.Refresh();
            }
            else
            {
                Writelog("Test RTC " + Convert.ToString(sekundy + ":" + minuty + ":" + hodiny + " " + den + " ") + Convert.ToString(pomDD.ToString() + "." + pomMi.ToString() + ".") + Convert.ToString(2000 + pomDR) + "| ERROR |");
                Writeprotocol("RTC", Convert.ToString(sekundy + ":" + minuty + ":" + hodiny + " " + den + " ") + Convert.ToString(pomDD.ToString() + "." + pomMi.ToString() + ".") + Convert.ToString(2000 + pomDR), "ERROR");
                node.BackColor = Color.Red;
                treeView1.Refresh();
                ShowError("Test RTC - ERROR");
            }
            node.Checked = false;
        }

        /// <summary>
        /// Makes sure the server holds no earlier address for the board, asks the server for the
        /// address of this order line and writes it to the board. An existing address is released
        /// only if the operator agrees; refusing records an error and jumps to goend with nothing
        /// written. A "false" reply means no address: ADDRESSid becomes "0", ADDRESSvalue
        /// "default", and the board is not written.
        /// </summary>
        private void SetAddress(TreeNode node)
        {

            //najdi adresu
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
            if (rozdelenaradka[4] != "0")
            {
                DialogResult YesorNo = MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5] + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", MessageBoxButtons.YesNo);
                if (YesorNo == DialogResult.Yes)
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(new char[] { ';' });

                    Writelog("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber);
                    Writelog(datafromserver[0]);

                    // Release counts as done when the first field contains "ok" in any letter
                    // case; anything else goes to ShowError, but the new address is still looked
                    // up below.
                    if (rozdelenaradka[0].ToLower().Contains("ok"))
                    {
                        Writelog("Smazání přiřazené adresy: " + rozdelenaradka[0]);
                        node.BackColor = Color.LightGray;
                    }
                    else
                    {
                        Writelog("Smazání přiřazené adresy neproběhlo. " + rozdelenaradka[0]);
                        ShowError("Smazání přiřazené adresy neproběhlo.\r\n" + rozdelenaradka[0]);
                    }
                }
                else
                {
                    ShowError("DPS již obsahuje přiřazenou adresu!" + rozdelenaradka[5]);
                    goto goend;
                }
            }

            //find adresu
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
            if (rozdelenaradka[0] == "false")
            {
                ADDRESSid = "0";
                ADDRESSvalue = "default";
                Writelog("Set address: default");
                node.BackColor = Color.LightGray;
            }
            else
            {

                rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
                ADDRESSid = rozdelenaradka[0];
                ADDRESSvalue = rozdelenaradka[1];
                // A masked write of 0x0001 to register 3 comes before the address write, as it
                // does before each clock register in SetRTC and before the final write in
                // UploadParametrizace.
                MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog);
                Thread.Sleep(1000);
                // Convert.ToUInt16 throws on text that is not a whole number from 0 to 65535, and
                // that exception reaches Start's catch; the address goes into the low byte of
                // register 4 under mask 0x00FF.
                ushort adresanaset = Convert.ToUInt16(ADDRESSvalue);
                MODBUS.MaskWriteFunction(0x01, 0x0004, 0x00FF, adresanaset, TbLog);
                Thread.Sleep(1000);

                Writelog("Now set address: " + ADDRESSvalue + " " + rozdelenaradka[2]);
                Writeprotocol("ADDRESS", "Set address: " + ADDRESSvalue + " " + rozdelenaradka[2], "OK");
                node.BackColor = Color.LightGreen;
            }

        goend:
            node.Checked = false;
        }

        /// <summary>
        /// Fetches the parameter file for the order line and writes each non-empty line to slave
        /// 0x01 as a register and value, retrying failed writes; after the loop it repeats a masked
        /// write of 0x0001 to register 3 followed by the last register write until both succeed. A
        /// reply of "false" leaves the node gray with status X; any parse or Modbus failure is
        /// caught, logged as ERROR and passed to ShowError.
        /// </summary>
        private void UploadParametrizace(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            ushort reg = 0;
            ushort val = 0;

            //pokus se nastavit registry 3x;
            int opakovani = 0;

            try
            {
                if (datafromserver[0] != "false")
                {
                    // The count includes empty lines, so a trailing newline adds one.
                    Writelog("Počet parametrů: " + datafromserver.Length.ToString());
                    for (ushort j = 0; j < datafromserver.Length; j++)
                    {
                        if (datafromserver[j] == "") continue;

                        string[] datafromserver1 = datafromserver[j].Split(new char[] { ';' });

                        datafromserver1[1] = datafromserver1[1].Replace("\t", "");

                        // Register numbers are shifted up by one: the line "5;0x1A" writes 26 to
                        // register 6 and "7;300" writes 300 to register 8; a non-numeric first
                        // field throws into the catch below.
                        reg = Convert.ToUInt16((Convert.ToInt16(datafromserver1[0]) + 1));

                        // Any value containing "0x" is read as hexadecimal after that prefix is
                        // removed, everything else as decimal; tabs were stripped just before.
                        if (datafromserver1[1].Contains("0x"))
                        {
                            val = Convert.ToUInt16(datafromserver1[1].Replace("0x", ""), 16);
                        }
                        else
                        {
                            val = Convert.ToUInt16(datafromserver1[1], 10);
                        }

                        again:
                        MODBUS.WriteFunction(0x01, reg, val, TbLog);
                        if (!MODBUS.writeerror)
                        {
                            Writelog("Parametrizace - REG: " + reg.ToString() + " VALUE: " + val.ToString() + "(0x" + val.ToString("X2") + ") - OK");
                            Writeprotocol("PARAM", reg.ToString() + " VALUE: " + val.ToString() + "(0x" + val.ToString("X2") + ")", "OK");
                        }
                        else
                        {
                            Writelog("Parametrizace - REG: " + reg.ToString() + " VALUE: " + val.ToString() + "(0x" + val.ToString("X2") + ") - ERROR");
                            Writeprotocol("PARAM", reg.ToString() + " VALUE: " + val.ToString() + "(0x" + val.ToString("X2") + ")", "ERROR");

                            // opakovani is shared by all lines of the file, so three retries in
                            // total are allowed for the whole file; after that the
                            // ArgumentException carrying modbusStatus goes to the catch below.
                            if (opakovani < 3)
                            {
                                opakovani++;
                                goto again;

                            }
                            else
                            {
                                throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                            }

                        }

                    }

                    //zapsat posledni hodnotu a ukonci zapis
                    int opakovani1 = 0;
                    // Tries the closing pair at most four times: the counter is checked after each
                    // failed attempt and the fourth failure throws. If every line was empty, reg
                    // and val are still 0 here, so 0 is written to register 0.
                    while (true)
                    {
                        MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog);
                        if (!MODBUS.writeerror)
                        {
                            MODBUS.WriteFunction(0x01, reg, val, TbLog);
                            if (!MODBUS.writeerror)
                            {
                                break;
                            }
                        }

                        if (opakovani1 < 3)
                        {
                            opakovani1++;
                        }
                        else
                        {
                            throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                        }
                    }

                    Writelog("Parametrizace: Nahrán parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nahrán parametrizační soubor.", "OK");
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Parametrizace: Nebyl nalezen žádný parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nebyl nalezen žádný parametrizační soubor", "X");
                    node.BackColor = Color.LightGray;
                }
            }
            catch (Exception ex)
            {
                Writeprotocol("PARAM:", "Chyba při nahrávání parametrizačního souboru!", "ERROR");
                ShowError("Chyba při nahrávání parametrizačního souboru!\r\n" + ex);
                node.BackColor = Color.Red;
            }

            node.Checked = false;

        }

        /// <summary>
        /// Registers a passed board on the server with its order line, ADDRESSid, the fixture from
        /// setting Kazeta, the user and FWid; does nothing when error is set. Only a first reply
        /// line equal to "OK;" plus the serial counts as recorded and leads to the label dialog.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (!error)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWid, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");
                    if (printlabel)
                    {
                        Beep(1);
                        FormWhatDoNext myForm = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        myForm.ShowDialog();
                        int message;
                        // Returnvalue 3 prints one pass label and keeps printlabel on; 1 or any
                        // other value turns it off for every later board of this form.
                        switch (message = FormStart.returnvalue)
                        {
                            case 1:
                                {
                                    printlabel = false;
                                    break;
                                }
                            case 3:
                                {
                                    string caption = "Otestovano na: " + FormStart.kazetaNAME;
                                    // The label line holds the module id and ADDRESSvalue, for
                                    // example "PN: 123 ADR: default" when the server had no
                                    // address for the order line.
                                    string l1 = "PN: " + FormStart.moduleID + " ADR: " + ADDRESSvalue;
                                    string l2 = "";
                                    string uzivatel = FormStart.uzivatelJmeno;
                                    string date = DateTime.Now.ToString();
                                    string line1 = DPSmainserialnumber;
                                    string line2 = "DPSSN: " + DPSmainserialnumber;
                                    string line3 = "TESTED";
                                    string pocettisku = "1";
                                    string tiskarna = FormStart.printerNAME;

                                    PrintLabelviamng print = new PrintLabelviamng();
                                    print.Print(caption, l1, l2, uzivatel, date, line1, line2, line3, pocettisku, tiskarna);

                                    printlabel = true;

                                    break;
                                }
                            default:
                                {
                                    printlabel = false;
                                    break;
                                }
                        }
                    }
                }
                else
                {
                    // A failed registration only informs the operator and writes an ERROR row;
                    // error stays false, so EndTest still treats the board as passed.
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    Writeprotocol("FW", " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "ERROR");
                }
            }

        }

        private bool Vhodnadeska(string idvyrobku)
        {
            //kontrola zda je deska v sablone vyrobku

            try
            {
                string[] datafromserver1 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver1[0] = "";

                string[] datafromserver2 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver2[0] = "";

                string[] datafromserver3 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + FormStart.qrcode, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver3[0] = "";

                foreach (string radka in datafromserver1)
                {
                    if (radka != "")
                    {
                        if (radka.Split(new char[] { ';' })[0] == datafromserver3[1].Split(new char[] { ';' })[1])
                        {
                            return true;
                        }
                    }
                }

                foreach (string radka in datafromserver1)
                {
                    if (radka != "")
                    {
                        if (radka.Split(new char[] { ';' })[1] == datafromserver2[1].Split(new char[] { ';' })[6])
                        {
                            ShowError("Načtena nevhodná deska\r\nMusí být použita deska: " + datafromserver2[1].Split(new char[] { ';' })[6]);
                        }
                    }
                }

                return false;
            }

            catch (Exception ex)
            {
                ShowError("Kontrola vhodnosti DPS selhala.\r\n" + ex.Message);
                return false;
            }

            
        }

        /// <summary>
        /// Builds FormStart.FW with FindFWs, asks the server whether the board may be programmed,
        /// switches the programmer connection through slave 0x02 register 10, runs the upload
        /// through a RenesasE1 instance, judges it from the protocol text, then power-cycles the
        /// board and waits for it to start. Returns false when FindFWs fails or the server or
        /// operator stops programming; once an upload has been attempted it returns true whether it
        /// passed or not, failures being reported through ShowError.
        /// </summary>
        private bool nahraniFinalE1(TreeNode node)
        {

            if (FindFWs(FormStart.moduleID))
            {
                //ODKAZ NA PROCESOR A FNC UPLOAD
                //je dps volna k programovani - pokud je volna, prirad cloveka k ni
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);

                if (datafromserver[0].Contains("error;1"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
                if (datafromserver[0].Contains("error;2"))
                {

                    Beep(1);
                    FormWhatDoNext myForm = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete přeprogramovat tuto desku?", "Přeprogramovat", "", "Ne", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
                    myForm.ShowDialog();
                    int message;
                    switch (message = FormStart.returnvalue)
                    {
                        case 1:
                            {
                                //UVOLNIT
                                string[] data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writeprotocol("MAN", "Uvolnit desku k programování ? ", "?");
                                if (!data[0].Contains("OK") | data[0] == null)
                                {
                                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + data[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                    return false;
                                }
                                break;
                            }
                        case 3:
                            {
                                return false;
                              
                            }
                    }
                }
                else if (datafromserver[0].Contains("error;3"))
                {
                    Beep(1);
                    FormWhatDoNext myForm = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", "", "Ne", "", Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    myForm.ShowDialog();
                    int message;
                    switch (message = FormStart.returnvalue)
                    {
                        case 1:
                            {//UVOLNIT
                                string[] data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writeprotocol("MAN", "Uvolnit desku k programování ? ", "?");
                                if (!data[0].Contains("OK") | data[0] == null)
                                {
                                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + data[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                    return false;
                                }
                                break;
                            }
                        case 3:
                            {
                                return false;

                            }

                    }
                }
                else if (datafromserver[0].Contains("error;4"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;5"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;6"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;"))
                {
                    ShowError(datafromserver[0].Replace("error;", ""));
                    return false ;
                }



                // Masked write of 0x0008 under mask 0x0008 to slave 0x02 register 10, logged as
                // connecting the programmer adapter; the 0x00FF mask write after programming
                // clears it again.
                MODBUS.MaskWriteFunction(0x02, 10, 0x0008, 0x0008, TbLog);
                Writelog("Programmer adapter connected to processor.");
                Writelog("Final FW: programming...");
                Application.DoEvents();



                RenesasE1 E1 = new RenesasE1();

                E1.FoundFW(PROCname);
                // FWid comes from row 0 of FormStart.FW, independently of which file lastfirmware
                // names.
                FWid = FormStart.FW[0, 3];
                FWfile = E1.lastfirmware;
                Writelog("Final FW: " + E1.lastfirmware);
                Writelog("Final FW ID: " + FWid);

                // UploadCMD receives the copy in the fixed temp folder, which overwrites any file
                // of the same name; the .rpj project is searched in the original file's folder and
                // all its subfolders, and the first hit is used.
                File.Copy(E1.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(E1.lastfirmware), true);
                Writelog("Copy FW to temp. OK ");

                string path = Path.GetDirectoryName(E1.lastfirmware);
                string[] allfoundFiles = Directory.GetFiles(path, "*.rpj", SearchOption.AllDirectories);

                // An empty search result makes allfoundFiles[0] throw IndexOutOfRangeException,
                // which leaves Test and ends in Start's catch.
                string rpjfilepath = allfoundFiles[0];
                Writelog("RPJ file: " + rpjfilepath);

                Writelog("Uploading FW ... ");
                E1.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(E1.lastfirmware), rpjfilepath, PROCname);

                KillProcess killerror = new KillProcess("WerFault");
                killerror = new KillProcess("RFP");

                TbProtokol.AppendText(DateTime.Now.ToString() + " E1: " + E1.GetLog() + "\r\n");



                // The pass decision searches the whole protocol text box, after GetLog's text has
                // been appended, for "Autoprocedure(E.P) PASS"; the exitcode set here is what the
                // branch below reads.
                if (TbProtokol.Text.Contains("Autoprocedure(E.P) PASS"))
                {
                    E1.exitcode = 0;
                }
                else
                {
                    E1.exitcode = 1;
                }

                //vyhodnoceni
                if (E1.exitcode == 0)
                {
                    Writeprotocol("FINAL FW", "Nahrán finální FW: " + E1.lastfirmware, "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writeprotocol("FINAL FW", "Nenahrán finální FW: " + E1.lastfirmware, "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Upload final FW - ERROR");
                }

                // Mask 0x00FF with value 0 on register 10 is logged as disconnecting both the
                // programmer and power; after 2 s, 0x0080 is written and 13 s are allowed for the
                // module to start before the next step runs.
                MODBUS.MaskWriteFunction(0x02, 10, 0x00FF, 0x0000, TbLog);
                Writelog("Renesas E1 disconnected...");

                Writelog("Power disconnected...");
                Thread.Sleep(2000);
                MODBUS.WriteFunction(0x02, 10, 0x0080, TbLog);

                Writelog("AC Power connected...");
                Writelog("Wait for module start...");

                Application.DoEvents();
                Thread.Sleep(13000);
                Writelog("Module restarted...");

                treeView1.Refresh();
                Application.DoEvents();

                return true;
            }
            else return false;
        }

        /// <summary>
        /// Pulses slave 0x02 register 13 pocetpipnuti times, writing 0x0500 then 0 with 200 ms
        /// after each write, so Beep(3) blocks for 1.2 s; a count of zero or less writes nothing.
        /// </summary>
        private void Beep(int pocetpipnuti)
        {
            for (int j = 0; j < pocetpipnuti; j++)
            {
                MODBUS.WriteFunction(0x02, 13, 0x0500, TbLog);
                Thread.Sleep(200);
                MODBUS.WriteFunction(0x02, 13, 0x0000, TbLog);
                Thread.Sleep(200);
            }

        }
        #endregion
    }
}
