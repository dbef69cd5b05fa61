/*
 * Runs an automated production test of one FCR013 board on a fixture. The Load handler calls
 * Start, which connects the bench supply, opens the Modbus master, takes the board's six-digit
 * serial from a QR scan, waits for the board to be seated and calls Test. Test runs the tree
 * view's checked steps in fixed index order; most steps write to one Modbus unit and read back
 * from the other, and record results in the log box, the protocol box and the node colour.
 * ShowError records only the first failure of a run, sets the shared error flag and unchecks every
 * node, so Test skips the steps that follow. Evidence and EndTest then report to the server and
 * wait for the board to be removed. The final dialog's choice, left in FormStart.returnvalue,
 * tells Start whether to loop for the next board.
 */
using AutoTester3;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Modbus_Poll_CS;
using RIGOL;
using System.Diagnostics;
using System.IO;

namespace AutoTester3
{
    public class FormA10_FCR013 : Form
    {
        /// <summary>
        /// Used only by EndTest, which sends the form name and the full log text when a run ended
        /// with an error.
        /// </summary>
        private SendEmail email = new SendEmail();        
        /// <summary>
        /// Start uses it to put the product photo into the right panel of the upper split
        /// container, searching with "automat" and the form name.
        /// </summary>
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Settings lookup for the Modbus port and baud rate, the supply's network address, and the
        /// fixture id that Evidence sends to the server.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Bench supply whose channel 1 feeds the board 24 V. StartTestRigol connects it on each
        /// pass of Start and EndTest closes it, so each board gets a fresh connection.
        /// </summary>
        private RIGOL.RIGOL_DP8xx RIGOLDP832A = new RIGOL.RIGOL_DP8xx();
        /// <summary>
        /// Modbus master shared by every step. By the log texts and the Beep method, unit 2 is the
        /// fixture (AC 24 V switching, programmer adapter, beeper, measured inputs) and unit 1 is
        /// the board under test; readerror and writeerror report the outcome of the last call.
        /// </summary>
        private modbus MODBUS = new modbus();
        /// <summary>
        /// Server client. SEND returns the reply text, and every caller splits it on CRLF or LF and
        /// reads it by line index and by ';' field index.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// One-element buffer that every ReadFunction call fills by ref; each check reads values[0]
        /// directly after its own read call.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Run verdict: cleared in Test, set only by ShowError, and read by EndTest (upload flag,
        /// beeps or e-mail, removal prompt) and by Evidence, which registers the board only while
        /// it is false.
        /// </summary>
        private bool error;
        /// <summary>
        /// BCD register images that SetRTC writes to board registers 0x31–0x34; TestRTC compares
        /// the clock it reads against them, so nothing may change them between the two calls.
        /// </summary>
        private long RTCvalue1;
        private long RTCvalue2;
        private long RTCvalue3;
        private long RTCvalue4;
        /// <summary>
        /// Six-character board serial from the QR scan in Start; used in the server queries about
        /// the board and printed on both label kinds.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSname;
        /// <summary>
        /// Board id taken from the last filled row of the firmware list in FindFWs; sent in the
        /// availability queries of UploadChip and nahraniFinalE1, so FindFWs must run before
        /// either.
        /// </summary>
        private string DPSID;
        /// <summary>
        /// Address id sent by Evidence; "0" until SetAddress receives an address, and SetAddress
        /// sets it back to "0" when the server answers "false".
        /// </summary>
        private string ADDRESSid = "0";
        /// <summary>
        /// Address text that SetAddress writes to the board and that the pass label prints;
        /// "default" when the server assigns none.
        /// </summary>
        private string ADDRESSvalue;
        private string FWfile;
        /// <summary>
        /// Firmware id from the first row of FormStart.FW, stored by nahraniFinalE1 and sent by
        /// Evidence.
        /// </summary>
        private string FWid;
        /// <summary>
        /// Filled by ref with channel 1 power readings in MinPowerTest.
        /// </summary>
        private double power;
        /// <summary>
        /// Scratch arrays for the server replies, also used for rozdelenaradka below. Each query
        /// overwrites them, so a caller must read the fields it needs before it sends the next
        /// query.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// List of firmware ids uploaded through UploadChip, each followed by a comma; Start
        /// empties it on every pass, so ids 12 and 15 leave "12,15,".
        /// </summary>
        private string uploadedFW;
        /// <summary>
        /// Whether Evidence asks about a pass label. Once the operator declines, it stays false for
        /// the life of this form, because only Evidence ever assigns it.
        /// </summary>
        private bool printlabel = true;
        /// <summary>
        /// Designator handed to the RenesasE1 helper's FoundFW in nahraniFinalE1.
        /// </summary>
        private string PROCname = "U1";
        private System.ComponentModel.IContainer components = null;
        private TextBox TbLog;
        private TextBox TbProtokol;
        private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;

        /// <summary>
        /// InitializeComponent also wires Load to FormMain_Load, so the whole test loop starts as
        /// soon as the form loads.
        /// </summary>
        public FormA10_FCR013()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start blocks inside the Load handler until the loop ends; the window stays responsive
        /// only through the DoEvents calls spread across the steps.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        #region Barcode Read
        private delegate void BarCodeEnd();

        /// <summary>
        /// Closing handler for a FormBarCode dialog. Invoke runs BarCodeReadEnd synchronously on
        /// this form's thread, so FormStart.barcode is read after the dialog has closed.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }
        #endregion


        /// <summary>
        /// Releases the Modbus port when the form closes; the supply is closed earlier, in EndTest.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }

        /// <summary>
        /// Handles the scan left in FormStart.barcode. An empty or null value does nothing. A
        /// six-character value gets a header in the protocol box and is saved to file. Any other
        /// length asks for a rescan and opens FormBarCode(6); closing that dialog calls this method
        /// again, so the cycle repeats until six characters arrive.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if ((FormStart.barcode != "") && (FormStart.barcode != null))
            {
                if (FormStart.barcode.Length == 6)
                {
                    Writelog("Serial number: " + FormStart.barcode.ToString());

                    // The header (module, serial, current time) must end up on top, so the old
                    // text is saved, the box is rewritten with the header and the old text is
                    // appended back.
                    string OLDTEXT = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tFCR013  \r\n";

                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(OLDTEXT);

                    try
                    {
                        // Per-serial protocol file in the folder held at FormStart.SAVEDATA[21].
                        // The newest protocol goes on top, separated from the earlier history by
                        // the rule line of '=' signs.
                        string path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";

                        StringBuilder sb = new StringBuilder();

                        // The whole existing file is read and closed before the writer reopens the
                        // same path, because StreamWriter(path) truncates the file.
                        using (StreamReader file = new StreamReader(path))
                        {
                            sb.AppendLine(TbProtokol.Text);
                            sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            sb.Append(file.ReadToEnd());
                            file.Close();
                        }

                        using (StreamWriter file = new StreamWriter(path))
                        {
                            file.Write(sb.ToString());
                        }
                    }
                    catch
                    {
                        // Reached when reading or rewriting fails, for instance when no file
                        // exists yet for this serial; the file is then created holding only the
                        // current protocol.
                        string path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";

                        System.IO.StreamWriter sw = new System.IO.StreamWriter(path);

                        sw.WriteLine(TbProtokol.Text);
                        sw.Close();
                    }
                }
                else
                {
                    // Wrong-length scan: after the message, a new six-character barcode dialog
                    // opens without blocking, and its close event brings control back into this
                    // method.
                    string message = "Rescan barcode! ";
                    string title = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(message, title, buttons);
                    FormBarCode barcode = new FormBarCode(6);
                    barcode.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    barcode.Show();                    
                }
            }            
        }

        /// <summary>
        /// Programs the board with a processor-specific method chosen by name. Each FormStart.FW
        /// row whose column 1 contains a FormStart.PROCESORTYPE type and whose column 0 contains
        /// oznaceninaDPS supplies the method name from PROCESORTYPE column 1. The server is asked
        /// whether the board may be programmed, and the method is then invoked by reflection.
        /// FindFWs must already have filled FormStart.FW and DPSID; a success turns the node green
        /// and appends the firmware id to uploadedFW.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            // Becomes true at the first successful upload. It is tested at the end of each
            // matching row, so a failing row that comes before any success reports through
            // ShowError even if a later row succeeds.
            bool FW = false;

            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int y = 0; y < FormStart.PROCESORTYPE.GetLength(0); y++)
                {

                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[y, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string method = FormStart.PROCESORTYPE[y, 1]; //Get programmer functions
                            Writelog("Programovací funkce: " + method);

                            //**************************************
                            if (method == "")
                            {
                                // With no method name there is only this message; the row then
                                // reaches the end-of-row check, which calls ShowError unless an
                                // earlier row succeeded.
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                
                            }
                            else
                            {
                                //*****************************************
                                // ZDE KONTROLA PRIRAZENI PROGRAMOVACI FCE
                                //*****************************************
                                if ((DPSmainserialnumber != "") && (DPSmainserialnumber != null))
                                {
                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                    Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                                    // Cleared by any branch below that refuses the board; a reply
                                    // without "error;" leaves it true and programming goes ahead.
                                    bool upload = true;

                                    // Codes 1, 4, 5 and 6 only show the server's text and refuse
                                    // the board; codes 2 and 3 let the operator release the board
                                    // first.
                                    if (datafromserver[0].Contains("error;1"))
                                    {
                                        //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě oddělaná v dps_plossch"
                                        System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                        upload = false;
                                    }
                                    else if (datafromserver[0].Contains("error;2"))
                                    {
                                        //chci prepsat fw ? 
                                        Beep(1);
                                        // Code 2: the operator may re-program the board. The
                                        // choice comes back through FormStart.returnvalue, where 1
                                        // stands for the first button.
                                        FormWhatDoNext WhatD = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete přeprogramovat tuto desku?", "Přeprogramovat", "", "Ne", "", Color.LightGreen, Color.LightGray, Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.Yellow, ""); WhatD.ShowDialog();
                                        int dialogresult = FormStart.returnvalue;
                                        switch (dialogresult)
                                        {
                                            case 1:
                                                {
                                                    //muzu prepsat FW deska - galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=639013&id_zamestnance=1022
                                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                                    Writeprotocol("MAN", "Uvolnit desku k programování ? ", "?");
                                                    if ((datafromserver[0].Contains("OK")) && (datafromserver[0] != null))
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                                        upload = false;
                                                        break;
                                                    }
                                                }
                                            // Any answer other than the first button refuses the
                                            // board.
                                            default: { upload = false; break; }
                                        }
                                    }
                                    else if (datafromserver[0].Contains("error;3"))
                                    {
                                        //Deska je plna a chci ji pouzit
                                        Beep(1);
                                        // Code 3 is handled like code 2, with a different prompt
                                        // and different colours.
                                        FormWhatDoNext WhatD = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", "", "Ne", "", Color.LightGray, Color.LightGray, Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                                        WhatD.ShowDialog();
                                        int dialogresult = FormStart.returnvalue;
                                        switch (dialogresult)
                                        {
                                            case 1:
                                                {
                                                    //muzu prepsat FW deska - galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=639013&id_zamestnance=1022
                                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                                    Writeprotocol("MAN", "Uvolnit desku k programování ? ", "?");
                                                    if ((datafromserver[0].Contains("OK")) && (datafromserver[0] != null))
                                                    {
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                                        upload = false;
                                                        break;
                                                    }
                                                }
                                            default: { upload = false; break; }
                                        }


                                    }
                                    else if (datafromserver[0].Contains("error;4"))
                                    {
                                        //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě evidovaná v vyroba_dps (pouze seriove cislo nebo nahrane FW)"
                                        MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                        upload = false;
                                    }
                                    else if (datafromserver[0].Contains("error;5"))
                                    {
                                        //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě oddělaná v dps_p_ploschich"
                                        System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                        upload = false;
                                    }
                                    else if (datafromserver[0].Contains("error;6"))
                                    {
                                        //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě oddělaná v dps_p_ploschich"
                                        System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                        upload = false;
                                    }
                                    else if (datafromserver[0].Contains("error;"))
                                    {
                                        //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě oddělaná v dps_plossch"
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        // Any other error code goes through ShowError. The break
                                        // leaves the processor-type loop for this firmware row,
                                        // which skips both the upload and the end-of-row check.
                                        break;
                                    }
                                    //************************************
                                    if (upload)
                                    {
                                        // Type.GetMethod(string) finds the method by exact name
                                        // among this type's public methods. It must take one
                                        // string, the board designation, and return an int in
                                        // which 1 means success.
                                        Type thisType = this.GetType();
                                        System.Reflection.MethodInfo theMethod = thisType.GetMethod(method);
                                        Writelog("Programovací funkce spuštěna: " + method);
                                        if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                        {
                                            Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                            uploadedFW = uploadedFW + FormStart.FW[i, 3] + ",";
                                            node.BackColor = System.Drawing.Color.LightGreen;
                                            node.Checked = false;
                                            FW = true;
                                        }
                                        else
                                        {
                                            Writeprotocol("FW", "FW: " + FormStart.FW[i, 2].ToString(), "ERROR");
                                            node.BackColor = System.Drawing.Color.Red;
                                            node.Checked = false;
                                        }
                                    }
                                }
                            }
                            Writelog("Upload chip end.");
                            if (!FW) { ShowError("FW pro " + oznaceninaDPS + " nebylo možné nahrát!\r\nZkontrolujte dostupný FW v managementu."); }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Finishes a run. It uploads protocol and log to the server with the error flag, switches
        /// off AC 24 V through unit 2 register 0x0a, closes the supply, then beeps twice on a pass
        /// or e-mails the log on a failure; exceptions in that part only produce a message box. It
        /// then shows a non-modal removal prompt, polls until the board is out, and ends with the
        /// modal dialog whose answer Start uses to choose the next pass.
        /// </summary>
        private void EndTest()
        {
            FormWhatDoNext odeberdesku;
            try
            {
                // Uploaded first, so the log lines written from here on, such as the removal
                // prompt, are not in the server copy.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                MODBUS.WriteFunction(2, 10, 0x00, TbLog);
                Writelog("Odpojeno napájení AC 24V.");
                RIGOLDP832A.Close();
                if (!error)
                {
                    Beep(2);
                }
                else
                {
                    email.SEND(this.Name,TbLog.Text);
                }
                Writelog((": Odeberte desku... \r\n"));
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

            // The wording and the last colour depend on the verdict. Show instead of ShowDialog
            // keeps this method running so it can poll for removal.
            if (error)
            {
                odeberdesku = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, ""); odeberdesku.Show();
            }
            else
            {
                odeberdesku = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray   , Color.Salmon, Color.LightGreen, ""); odeberdesku.Show();
            }

            // The first loop repeats the read every 500 ms until one succeeds, so the wait below
            // never starts from a failed read.
            MODBUS.ReadFunction(0x02, 0x0012, TbLog, ref values);
            while (MODBUS.readerror)
            {
                MODBUS.ReadFunction(0x02, 0x0012, TbLog, ref values);
                Application.DoEvents();
                System.Threading.Thread.Sleep(500);
            }
            // Waits until unit 2 register 0x12 reads 200 or more. This is the opposite of the
            // insertion wait in Start, where the reading must drop to 200 or less.
            while (values[0] < 200) //Je připojeno AC 24 V? 2byte je vyšší než 200?
            {
                MODBUS.ReadFunction(0x02, 0x0012, TbLog, ref values);
                Application.DoEvents();
                System.Threading.Thread.Sleep(500);
            }
            odeberdesku.Close();


            // Following the button numbering the other dialogs' switch statements use,
            // "Naprogramovat další" gives 1, "Zavřít okno" gives 3 and "Nezavírat" gives 4; Start
            // maps these to loop, close, or stay open.
            FormWhatDoNext konecodeberdesku = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, ""); konecodeberdesku.ShowDialog();
        }

        /// <summary>
        /// Records only the first failure of a run. While error is false it beeps three times,
        /// offers an error label, writes the message to protocol and log, unchecks every tree node
        /// and sets error. Any later call in the same run does nothing, so only the first failure
        /// text reaches the log, the protocol and the label.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                Beep(3);
                FormWhatDoNext dialog = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                dialog.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            chyba = chyba.PadRight(130, ' ');
                            string line1 = "ERROR: ";
                            string line2 = chyba.Substring(0, 60);
                            string line3 = chyba.Substring(60, 70);
                            string line4 = FormStart.uzivatelJmeno;
                            string line5 = DateTime.Now.ToString();
                            string line6 = DPSmainserialnumber;
                            string line7 = DPSmainserialnumber;
                            string line8 = "ERROR";
                            string line9 = "1";
                            string line10 = FormStart.printerNAME;
                            PrintLabelviamng PL = new PrintLabelviamng();
                            PL.Print(line1, line2, line3, line4, line5, line6, line7, line8, line9, line10);
                            break;
                        }
                    // Case 3 (the third button, "Netisknout") and any other value go straight on
                    // to the logging below.
                    case 3:
                        {
                            break;
                        }
                }

                // Logged after the dialog with the padded text, so this protocol row carries the
                // trailing spaces up to 130 characters.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Unchecking every node is what stops Test, because Test runs each step only while
                // its node is checked.
                foreach (TreeNode n in treeView1.Nodes)
                {
                    n.Checked = false;
                }
                error = true;
            }
        }
        #region Po sobe jdouci testy
        /// <summary>
        /// Loads the firmware list for a module id into FormStart.FW, one row per non-empty reply
        /// line after the header. DPSname and DPSID are overwritten by each filled row, so the last
        /// one wins. A reply of one line or less calls ShowError and returns false.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            int i = 0;

            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                FormStart.FW = new string[datafromserver.Length - 1, 4];

                foreach (string s in datafromserver)
                {
                    if (s != "")
                    {
                        rozdelenaradka = s.Split(new char[] { ';' });
                        // Field layout of a firmware line: 0 firmware id, 2 file path, 3 processor
                        // type (matched by UploadChip), 4 board designation, 5 board id, 6 board
                        // name.
                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0]; //ID FW
                        DPSname = rozdelenaradka[6]; //nase oznaceni desky
                        DPSID = rozdelenaradka[5]; //ID nase desky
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
        /// Main loop of the form. Each pass clears the protocol state, resets the tree, connects
        /// the supply and turns on channel 1 at 24 V and 1 A, opens Modbus, switches AC 24 V off,
        /// reads the serial by QR and waits for the board before calling Test. The retry counter
        /// pocet serves both retry points and is never reset, so over the form's life two failed
        /// attempts are retried and the next one closes the form. After Test, the final dialog's
        /// result decides whether to jump back to start.
        /// </summary>
        private void Start()
        {
            // Example: the supply fails, pocet goes 0→1 and the pass is retried; the scan is
            // empty, 1→2 and it is retried again; any further failure closes the form.
            int pocet = 0;
            try
            {
                #region Nacteni pozadi FormStart
                // The window title comes from the module name held in FormStart.
                Text = FormStart.moduleNAME;
                //Zobrazeni foografie produktu             
                findpic.FIND("automat", splitContainer5.Panel2, Name);
                #endregion

                // Every retry and every "program next" choice jumps back here, so everything below
                // is redone for each board, including the supply connection and Modbus Open.
                start:

                #region VYMAZANI postupu
                uploadedFW = "";
                FormStart.work = "";
                // Runs before any logging of the pass, since every later Writelog and
                // Writeprotocol call appends to these two boxes.
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                #endregion

                #region Vynulovani Trre
                // All eleven nodes start checked and grey; each step unchecks its own node when
                // done and colours it green or red.
                foreach (TreeNode n in treeView1.Nodes)
                {
                    n.Checked = true;
                    n.BackColor = Color.LightGray;   
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                #endregion

                #region kill renasas
                KillProcess killRFP = new KillProcess("qbp");
                #endregion

                #region Start modul Rigol
                // A supply failure uses the same pocet budget as a bad scan.
                if (!StartTestRigol())
                {
                    if (pocet < 2)
                    {
                        pocet++;
                        goto start;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }

                // StartTestRigol leaves both channels off; only channel 1 is switched on here, and
                // one second passes before Modbus traffic starts.
                RIGOLDP832A.CH1_SetVoltage(24);
                RIGOLDP832A.CH1_SetCurrent(1);
                RIGOLDP832A.CH1_Set_ON();

                System.Threading.Thread.Sleep(1000);
                #endregion

                #region Otevřeni MODBUSU
                // Port name and baud rate come from settings; framing is fixed at 8 data bits, no
                // parity and one stop bit.
                MODBUS.Open(findsetting.FindValueOf("MasterCOM"),
                    Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")),
                    8,
                    System.IO.Ports.Parity.None,
                    System.IO.Ports.StopBits.One);
                #endregion

                //**************************************
                //1BSP otevreme na ACDC AC 24V 
                //**************************************
                MODBUS.WriteFunction(2, 10, 0x00, TbLog);
                //**************************************



                #region Nacteni DPS čtečkou
                FormStart.qrcode = null;
                // qrcode was cleared just above, so a scan that sets nothing leaves null, which
                // the check below treats as a bad scan.
                FormQRCode frmqrcode = new FormQRCode("Načti DPS");
                frmqrcode.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Null becomes an empty string before padding, so a missing scan is logged as
                // "000000".
                Writeprotocol("AUT", "Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");


                // Accepted only as exactly six characters other than "000000"; the null test comes
                // before Length, so a null serial never reaches it.
                if ((DPSmainserialnumber == "") || (DPSmainserialnumber == null) || (DPSmainserialnumber == "000000") || (DPSmainserialnumber.Length != 6))
                {
                    if (pocet < 2)
                    {
                        pocet++;
                        goto start;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }
                else
                {
                    //1BPS odstranite testovany DPS
                    #region Vlozit desku
                    FormWhatDoNext VlozDesku = new FormWhatDoNext("Vložte DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray   , Color.Salmon, Color.Yellow, ""); VlozDesku.Show();

                    // Insertion wait: after one successful read, unit 2 register 0x12 is polled
                    // every 500 ms until it reads 200 or less.
                    MODBUS.ReadFunction(0x02, 0x0012, TbLog, ref values);
                    while (MODBUS.readerror)
                    {
                        MODBUS.ReadFunction(0x02, 0x0012, TbLog, ref values);
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }
                    while (values[0] > 200) //Je připojeno AC 24 V? 2byte je nižší než 200?
                    {
                        MODBUS.ReadFunction(0x02, 0x0012, TbLog, ref values);
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }
                    // The prompt closes only after the reading has dropped; Test then runs the
                    // steps for this board.
                    VlozDesku.Close();
                    #endregion
                    //1BSP vlozite novou desku a nastavte to. Do textového pole napište vyrobní číslo DPS.
                    Test();
                }
                #endregion


                // returnvalue holds whatever the last dialog set, normally the final dialog of
                // EndTest. 1 loops; 2 and 3 close the form with FormStart.work set to "mechanical"
                // or empty; 4 clears work and stays on the form.
                if (FormStart.returnvalue == 1)
                {
                    goto start;
                }
                else if (FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical";
                    Close();
                }
                else if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    Close();
                }
                else if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop; its text goes to the log and the form stays open.
                Writelog(ex.ToString());
            }
        }

        /// <summary>
        /// Runs the steps in fixed tree-index order, each only while its node is checked. Index 1
        /// only pumps messages. Because ShowError unchecks every node, the first recorded failure
        /// skips every later step, while Evidence and EndTest run in all cases.
        /// </summary>
        private void Test()
        {
            //navyseni pocitadla
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);


            treeView1.SelectedNode = null;
            // The verdict is reset for each board, after the service counter for this fixture name
            // has been raised.
            error = false;

            //Kontrola jestli je vybrana vhodna deska
            Vhodnadeska(FormStart.moduleID);

            #region MinPOWER
            // Vhodnadeska has already run, and its return value is discarded; an unsuitable board
            // reaches this point only through the ShowError it called, whose unchecked nodes skip
            // this and every later step.
            if (treeView1.Nodes[0].Checked == true)
            {
                MinPowerTest(treeView1.Nodes[0]);
                Application.DoEvents();
            }
            #endregion

            #region pokud je zielene, nahravani probehlo v poradku
            if (treeView1.Nodes[1].Checked == true)
            {
                Application.DoEvents();
            }
            #endregion

            #region E1 Programming
            if (treeView1.Nodes[2].Checked == true)
            {
                //**************************************
                //1NE nejprve je prijimatelna deska a pak se nahrava FW
                if (!nahraniFinalE1(treeView1.Nodes[2]))
                {
                    // nahraniFinalE1 returns false only when FindFWs fails or the server refuses
                    // the board; a failed upload has already gone through ShowError and returns
                    // true.
                    ShowError("Nahrání finálního FW se nezdařilo");
                }
                //**************************************
                
                Application.DoEvents();
            }
            #endregion

            #region Test DI
            if (treeView1.Nodes[3].Checked == true)
            {              
                TestDI(treeView1.Nodes[3]);
                Application.DoEvents();
            }
            #endregion

            #region Test DO
            if (treeView1.Nodes[4].Checked == true)
            {           
                TestDO(treeView1.Nodes[4]);
                Application.DoEvents();
            }
            #endregion

            #region Test AO
            if (treeView1.Nodes[5].Checked == true)
            {              
                TestAO(treeView1.Nodes[5]);
                Application.DoEvents();
            }
            #endregion

            #region UC RS485
            if (treeView1.Nodes[6].Checked == true)
            {
                TestUC(treeView1.Nodes[6]);
                Application.DoEvents();
            }
            #endregion

            #region Test LED
            if (treeView1.Nodes[7].Checked == true)
            {
                TestLED(treeView1.Nodes[7]);
                Application.DoEvents();
            }
            #endregion

            #region Test RTC
            if (treeView1.Nodes[8].Checked == true)
            {
                // Retry budget for the RTC step: after a first failure, node 8 is checked again
                // and the clock is set and tested anew; a second failure calls ShowError.
                int pocet = 0;
            rtcstart:
                treeView1.Nodes[8].Checked = true;
                // SetRTC must come before every TestRTC attempt. It stores the reference values in
                // RTCvalue1–4 and ends with the power cut and a five-second pause that TestRTC's
                // time window counts on.
                SetRTC();

                if (!TestRTC(treeView1.Nodes[8]))
                {
                    //nastala chyba
                    pocet++;

                    if (pocet < 2)
                    {
                        goto rtcstart;
                    }
                    else
                    {
                        ShowError("Test RTC - ERROR");
                    }
                }
                Application.DoEvents();
            }
            #endregion

            #region Parametrizace
            if (treeView1.Nodes[9].Checked == true)
            {
                UploadParametrizace(treeView1.Nodes[9]);
                Application.DoEvents();
            }
            #endregion

            #region Set address
            if (treeView1.Nodes[10].Checked == true)
            {
                SetAddress(treeView1.Nodes[10]);
                Application.DoEvents();
            }
            #endregion


            // Evidence registers the board only when no error was recorded; EndTest follows in
            // every case.
            Evidence(FormStart.moduleID);
            Application.DoEvents();

            EndTest();
            Application.DoEvents();
        }

        /// <summary>
        /// Connects to the supply at the address from settings on port 5555 and accepts it only if
        /// the identification reply contains the expected model string. Both channels are then
        /// switched off and set to 1 A and 24 V, with 100 ms between commands. Any exception,
        /// including a null reply reaching Contains, shows the same message and returns false.
        /// </summary>
        private bool StartTestRigol()
        {
            try
            {
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555,null);
                string data = null;
                RIGOLDP832A.GetIDN(out data);
                if (data.Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    Writelog("Power source RigolDP832 connected!");

                    RIGOLDP832A.CH1_Set_OFF();
                    System.Threading.Thread.Sleep(100);
                    RIGOLDP832A.CH1_SetCurrent(1);
                    System.Threading.Thread.Sleep(100);
                    RIGOLDP832A.CH1_SetVoltage(24.0);
                    System.Threading.Thread.Sleep(100);

                    RIGOLDP832A.CH2_Set_OFF();
                    System.Threading.Thread.Sleep(100);
                    RIGOLDP832A.CH2_SetCurrent(1);
                    System.Threading.Thread.Sleep(100);
                    RIGOLDP832A.CH2_SetVoltage(24.0);
                    System.Threading.Thread.Sleep(100);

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
        /// Opens the clicked picture's file with its associated program; a sender that is not a
        /// PictureBox is ignored.
        /// </summary>
        private void OpenPictures(Object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            if (pb != null)
            {
                Process.Start(pb.ImageLocation);
            }
        }

        /// <summary>
        /// Appends a timestamped line to the log box. DoEvents lets the window repaint and handle
        /// input during the long blocking steps, which is how a non-modal dialog can set
        /// FormStart.returnvalue while a step is still waiting.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Writes one fixed-width protocol row: the timestamp, "fce: message" padded with spaces to
        /// 60 characters, then "|Status|". For example, "DI1 ON" and "Test" give "DI1 ON: Test" (12
        /// characters) plus 48 spaces before "|OK|". Text of 60 characters or more gets no padding,
        /// since j is then zero or negative and the loop does not run.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            string name1 = fce + ": " + message;
            int j = 60 - name1.Length;
            string text = name1;
            for (int i = 0; i < j; i++)
            {
                text = text + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + text + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        #region MIN POWER
        /// <summary>
        /// Measures extra power draw: a channel 1 reading after a one-second settle is the
        /// baseline, then 0x00c0 is written to unit 2 register 0x0a and two seconds later the
        /// increase must lie strictly between 1 and 3 W. Example: 0.4 W before and 2.1 W after
        /// gives 1.7 W, a pass. The node is unchecked either way, and a three-second wait follows
        /// for the module to start.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {

            System.Threading.Thread.Sleep(1000);
            RIGOLDP832A.CH1_ReadPower(ref power);
            double avgpower = power;

            MODBUS.WriteFunction(0x02, 0x0a, 0x00c0, TbLog);
            System.Threading.Thread.Sleep(2000);
            RIGOLDP832A.CH1_ReadPower(ref power);
            double minpower = power - avgpower;

            #region Zapis a vyhodnoceni MIN POWER
            if ((minpower > 1) & (minpower < 3))
            {
                // The shown value is cut to three characters: 1.72 shows "1.7", 12.5 shows "12."
                // and an exact 2 shows "2" plus two spaces; the check itself uses the full value.
                Writelog("Min power(24V DC):  " + minpower.ToString().PadRight(3).Substring(0, 3) + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower.ToString().PadRight(3).Substring(0, 3) + "W", "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
                node.Checked = false;
            } 
            else
            {
                Writelog("Min power(24V DC):  " + minpower.ToString().PadRight(3).Substring(0, 3) + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower.ToString().PadRight(3).Substring(0, 3) + "W", "ERROR");
                ShowError("Min power (24V DC):  " + minpower.ToString().PadRight(3).Substring(0, 3) + "W \t\t|BAD|");                       
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
            }


            Writelog("Wait for start module...");
            System.Threading.Thread.Sleep(3000);
            #endregion
        } 
        #endregion       

        #region TEST DI
        /// <summary>
        /// Tests two digital inputs by mask-writing unit 2 register 0x0a and reading unit 1
        /// register 7. With (0x0001, 0x0001), bit 0x100 must be set and bit 0x200 clear; with
        /// (0x0003, 0x0002) the reverse. Each check logs on its own and calls ShowError on failure,
        /// but the method carries on and always returns true; the verdict lives in the node colour
        /// and in error. A last mask write with (0x0003, 0x0000) follows before the node is
        /// unchecked.
        /// </summary>
        private bool TestDI(TreeNode node)
        {
            node.BackColor = System.Drawing.Color.LightGreen;

            MODBUS.MaskWriteFunction(0x02, 0x0a, 0x0001, 0x0001, TbLog);
            #region Cekani na nastaveni digitalniho vstupu
            // Two seconds pass before each read; by the log texts, bit 8 of values[0] is DI1 and
            // bit 9 is DI2.
            System.Threading.Thread.Sleep(2000);
            MODBUS.ReadFunction(0x01, 0x0007, TbLog, ref values);
            #endregion 

            if ((values[0] & 0x100) > 0)
            {
                Writelog("DI1 ON - Test OK");
                Writeprotocol("DI1 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI1 ON - Test ERROR");
                Writeprotocol("DI1 ON", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST DI1 ON ERROR");
            }

            if ((values[0] & 0x200) == 0)
            {
                Writelog("DI2 OFF - Test OK");
                Writeprotocol("DI2 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI2 OFF - Test ERROR");
                Writeprotocol("DI2 OFF", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST DI2 OFF ERROR");
            }

            MODBUS.MaskWriteFunction(0x02, 0x0a, 0x0003, 0x0002, TbLog);
            #region Cekani na nastaveni digitalniho vstupu
            System.Threading.Thread.Sleep(2000);
            MODBUS.ReadFunction(0x01, 0x0007, TbLog, ref values);
            #endregion 

            if ((values[0] & 0x100) == 0)
            {
                Writelog("DI1 OFF - Test OK");
                Writeprotocol("DI1 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI1 OFF - Test ERROR");
                Writeprotocol("DI1 OFF", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST DI1 OFF ERROR");
            }

            if ((values[0] & 0x200) > 0)
            {
                Writelog("DI2 ON - Test OK");
                Writeprotocol("DI2 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI2 ON - Test ERROR");
                Writeprotocol("DI2 ON", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST DI2 ON ERROR");
            }


            MODBUS.MaskWriteFunction(0x02, 0x0a, 0x0003, 0x0000, TbLog);
            #region Cekani na nastaveni digitalniho vstupu
            System.Threading.Thread.Sleep(2000);
            #endregion 
            node.Checked = false;
            return true;
        }
        #endregion

        #region TEST AO
        /// <summary>
        /// Tests three analog outputs in three phases. Unit 1 register 0x0b receives 0x0064, then
        /// 0x6400, then 0, and in the last phase 0x6400 is mask-written into the high byte of
        /// register 0x0a instead; both 0x0064 and 0x6400 hold 100, in the low and in the high byte.
        /// After four seconds, unit 2 registers 0x12, 0x13 and 0x14 are read: the output expected
        /// on must read above 9850 and the other two below 150, with HEAT on in the first phase,
        /// COOL in the second and FAN in the third.
        /// </summary>
        private bool TestAO(TreeNode node)
        {
            node.BackColor = System.Drawing.Color.LightGreen;

            MODBUS.MaskWriteFunction(0x01, 0x0a, 0x000f, 0x0007, TbLog);
            MODBUS.WriteFunction(0x01, 0x0b, 0x0064, TbLog);
            MODBUS.MaskWriteFunction(0x01, 0x0a, 0xff00, 0x0000, TbLog);

            #region Cekani na nastaveni analogoveho vstupu
            System.Threading.Thread.Sleep(4000);
            MODBUS.ReadFunction(0x02, 0x0012, TbLog, ref values);
            #endregion 

            // Example: 9900 passes as on and 140 passes as off; any value from 150 to 9850 fails
            // both kinds of check.
            if (values[0] > 9850)
            {
                Writelog("AO HEAT ON - Test OK");
                Writeprotocol("AO HEAT ON", "Test", "OK");
            }
            else
            {
                Writelog("AO HEAT ON - Test ERROR" + values[0].ToString());
                Writeprotocol("AO HEAT ON", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST AO HEAT ON ERROR");
            }

            // 0x13 and 0x14 are read right after 0x12 with no further wait, so all three readings
            // come from the same four-second settle.
            MODBUS.ReadFunction(0x02, 0x0013, TbLog, ref values);

            if (values[0] < 150)
            {
                Writelog("AO COOL OFF- Test OK");
                Writeprotocol("AO COOL OFF", "Test", "OK");
            }
            else
            {
                Writelog("AO COOL OFF - Test ERROR" + values[0].ToString());
                Writeprotocol("AO COOL OFF", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST AO COOL OFF ERROR");
            }

            MODBUS.ReadFunction(0x02, 0x0014, TbLog, ref values);

            if (values[0] < 150)
            {
                Writelog("AO FAN OFF- Test OK");
                Writeprotocol("AO FAN OFF", "Test", "OK");
            }
            else
            {
                Writelog("AO FAN OFF - Test ERROR" + values[0].ToString());
                Writeprotocol("AO FAN OFF", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST AO FAN OFF ERROR");
            }

            // Second phase: 100 moves to the high byte of register 0x0b, so COOL at 0x13 must now
            // be on and HEAT off.
            MODBUS.WriteFunction(0x01, 0x0b, 0x6400, TbLog);
            MODBUS.MaskWriteFunction(0x01, 0x0a, 0xff00, 0x0000, TbLog);

            #region Cekani na nastaveni analogoveho vstupu
            System.Threading.Thread.Sleep(4000);
            MODBUS.ReadFunction(0x02, 0x0012, TbLog, ref values);
            #endregion 

            if (values[0] < 150)
            {
                Writelog("AO HEAT OFF - Test OK");
                Writeprotocol("AO HEAT OFF", "Test", "OK");
            }
            else
            {
                Writelog("AO HEAT OFF - Test ERROR" + values[0].ToString());
                Writeprotocol("AO HEAT OFF", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST AO HEAT OFF ERROR");
            }

            MODBUS.ReadFunction(0x02, 0x0013, TbLog, ref values);

            if (values[0] > 9850)
            {
                Writelog("AO COOL ON- Test OK");
                Writeprotocol("AO COOL ON", "Test", "OK");
            }
            else
            {
                Writelog("AO COOL ON - Test ERROR" + values[0].ToString());
                Writeprotocol("AO COOL ON", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST AO COOL ON ERROR");
            }

            MODBUS.ReadFunction(0x02, 0x0014, TbLog, ref values);

            if (values[0] < 150)
            {
                Writelog("AO FAN OFF- Test OK");
                Writeprotocol("AO FAN OFF", "Test", "OK");
            }
            else
            {
                Writelog("AO FAN OFF - Test ERROR" + values[0].ToString());
                Writeprotocol("AO FAN OFF", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST AO FAN OFF ERROR");
            }

            // Third phase: 0x0b is cleared and 100 goes into the high byte of register 0x0a, so
            // only FAN at 0x14 must be on.
            MODBUS.WriteFunction(0x01, 0x0b, 0x0000, TbLog);
            MODBUS.MaskWriteFunction(0x01, 0x0a, 0xff00, 0x6400, TbLog);

            #region Cekani na nastaveni analogoveho vstupu
            System.Threading.Thread.Sleep(4000);
            MODBUS.ReadFunction(0x02, 0x0012, TbLog, ref values);
            #endregion 

            if (values[0] < 150)
            {
                Writelog("AO HEAT OFF - Test OK");
                Writeprotocol("AO HEAT OFF", "Test", "OK");
            }
            else
            {
                Writelog("AO HEAT OFF - Test ERROR" + values[0].ToString());
                Writeprotocol("AO HEAT OFF", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST AO HEAT OFF ERROR");
            }

            MODBUS.ReadFunction(0x02, 0x0013, TbLog, ref values);

            if (values[0] < 150)
            {
                Writelog("AO COOL OFF - Test OK");
                Writeprotocol("AO COOL OFF", "Test", "OK");
            }
            else
            {
                Writelog("AO COOL OFF - Test ERROR" + values[0].ToString());
                Writeprotocol("AO COOL OFF", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST AO COOL OFF ERROR");
            }

            MODBUS.ReadFunction(0x02, 0x0014, TbLog, ref values);

            if (values[0] > 9850)
            {
                Writelog("AO FAN ON- Test OK");
                Writeprotocol("AO FAN ON", "Test", "OK");
            }
            else
            {
                Writelog("AO FAN ON - Test ERROR" + values[0].ToString());
                Writeprotocol("AO FAN ON", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST AO FAN ON ERROR");
            }
            node.Checked = false;
            return true;
        } 
        #endregion
        #region TEST DO
        /// <summary>
        /// Tests two digital outputs by reading unit 2 register 0x11 three seconds after each write
        /// to unit 1 register 0x1e: 0x0064 must set bit 0 (HEAT), then 0x6400 must set bit 1
        /// (COOL). Only the "on" bit of each phase is checked; a failure turns the node red and
        /// calls ShowError, and the method returns true either way.
        /// </summary>
        private bool TestDO(TreeNode node)
        {
            node.BackColor = System.Drawing.Color.LightGreen;

            MODBUS.MaskWriteFunction(0x01, 0x000a, 0x00ff, 0x001f, TbLog);
            MODBUS.WriteFunction(0x01, 0x001e, 0x0064, TbLog);
            #region Cekani na nastaveni digitalniho vystupu
            System.Threading.Thread.Sleep(3000);
            MODBUS.ReadFunction(0x02, 0x0011, TbLog, ref values);
            #endregion 

            #region  kontrola DO1 ON, nejnizsi bit naseho 2 byteu
            if ((values[0] & 0x0001) > 0)
            {
                Writelog("DO HEAT ON- Test OK");
                Writeprotocol("DO HEAT ON", "Test", "OK");
            }
            else
            {
                Writelog("DO HEAT ON - Test ERROR");
                Writeprotocol("DO HEAT ON", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST DO HEAT ON ERROR");
            }
            #endregion

            MODBUS.WriteFunction(0x01, 0x001e, 0x6400, TbLog);
            #region Cekani na nastaveni digitalniho vystupu
            System.Threading.Thread.Sleep(3000);
            MODBUS.ReadFunction(0x02, 0x0011, TbLog, ref values);
            #endregion 

            #region  kontrola DO2 ON, druhy bit naseho 2 byteu
            if ((values[0] & 0x0002) > 0)
            {
                Writelog("DO COOL ON- Test OK");
                Writeprotocol("DO COOL ON", "Test", "OK");
            }
            else
            {
                Writelog("DO COOL ON- Test ERROR");
                Writeprotocol("DO COOL ON", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("TEST DO COOL ON ERROR");
            }
            #endregion

            node.Checked = false;
            return true;
        } 
        #endregion

        #region TEST UC   
        /// <summary>
        /// Passes when reading unit 1 register 0x15 raises no Modbus read error; the verdict
        /// depends on MODBUS.readerror alone, not on RS485COM.
        /// </summary>
        private void TestUC(TreeNode node)
        {
            #region Cteni vstupních hodnot RS485
            MODBUS.ReadFunction(0x01, 0x0015, TbLog, ref values);
            double RS485COM = (double)values[0];
            RS485COM = RS485COM / 100;
            #endregion

            #region Pokud je RS485 funkcni otestujeme jej a oznacime stitkem
            // readerror reflects only the single read just above.
            if (MODBUS.readerror == false)
            {
                Writelog("Test UC - communication - OK");
                Writeprotocol("UC", "UC - communication", "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
            }
            else
            {
                Writelog("Test UC - communication - ERROR"); ;
                Writeprotocol("UC", "UC - communication", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("Test UC - communication - ERROR");
            }
            #endregion      
            node.Checked = false;
        }
        #endregion

        #region TEST LED
        /// <summary>
        /// Lets the operator judge three LEDs. returnvalue is zeroed and the dialog is shown
        /// non-modally; the loop then reads unit 1 register 0x15 every 500 ms while DoEvents lets a
        /// button click set FormStart.returnvalue. 1 passes and 3 fails; any other non-zero value
        /// keeps the node's colour, but the node is still unchecked.
        /// </summary>
        private void TestLED(TreeNode node)
        {
            #region kontrola inputu LED
            FormStart.returnvalue = 0;
            Beep(1);
            FormWhatDoNext LED = new FormWhatDoNext("Zkontrolujte 3x LED. \r\n Zelená - svítí\r\n Červená - bliká \r\nČervená - bliká \r\n", "LED - OK", "", "LED - ERROR", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, ""); LED.Show();
            while (FormStart.returnvalue == 0)
            {
                MODBUS.ReadFunction(0x01, 0x0015, TbLog, ref values);
                System.Threading.Thread.Sleep(500);
                Application.DoEvents();
            }
            #endregion 
            switch (FormStart.returnvalue)
            {
                case 1: //button OK
                    {
                        Writelog("TestLED - OK");
                        Writeprotocol("LED", "TestLED", "OK");
                        node.BackColor = System.Drawing.Color.LightGreen;
                        break;
                    }
                case 3: //button ERROR
                    {
                        Writelog("TestLED - ERROR");
                        Writeprotocol("LED", "TestLED", "ERROR");
                        node.BackColor = System.Drawing.Color.Red;
                        ShowError("TestLED - ERROR");
                        break;
                    }
            }
            node.Checked = false;
        }
        #endregion

        #region TEST BATTERY
        /// <summary>
        /// Divides unit 2 register 0x15 by 1000 and passes when the result lies strictly between 3
        /// and 3.5: 3280 gives 3.28 and passes, 3500 gives 3.50 and fails.
        /// </summary>
        private void TestBattery(TreeNode node)
        {
            node.BackColor = System.Drawing.Color.LightGray;

            MODBUS.ReadFunction(0x02, 0x0015, TbLog, ref values);
            double batt = (double)values[0];
            batt = batt / 1000;

            if ((batt < 3.5) & (batt > 3))
            {
                Writelog("Test battery voltage: " + batt.ToString("0.00") + "V - OK");
                Writeprotocol("BATT", "Test battery voltage: " + batt.ToString("0.00") + "V", "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
            }
            else
            {
                Writelog("Test battery voltage: " + batt.ToString("00.00") + "V - ERROR");
                Writeprotocol("BATT", "Test battery voltage: " + batt.ToString("0.00") + "V", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                ShowError("Test Battery voltage: " + batt.ToString("0.00") + "V - ERROR");
            }
            node.Checked = false;
        }
        #endregion

        #region Set RTC
        /// <summary>
        /// Sets the board's clock from the PC's current time as BCD words in unit 1 registers
        /// 0x31–0x34. Each write is preceded by a mask write of bit 0 of register 0x03, with 500 ms
        /// after every call. It then reads the words back into one log and protocol line, cuts the
        /// board's supply through unit 2 register 0x0a and waits five seconds, leaving TestRTC to
        /// restore power and check that the clock kept running.
        /// </summary>
        private void SetRTC()
        {
            // Weekdays are numbered Monday=1 through Sunday=7, unlike DayOfWeek, where Sunday is
            // 0.
            int den = 1;
            if (DateTime.Now.DayOfWeek.ToString() == "Monday")
            {
                den = 1;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Tuesday")
            {
                den = 2;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Wednesday")
            {
                den = 3;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Thursday")
            {
                den = 4;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Friday")
            {
                den = 5;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Saturday")
            {
                den = 6;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Sunday")
            {
                den = 7;
            }

            // Minutes as two BCD digits in the high byte, with the seconds byte zero: minute 37
            // gives (3<<12)+(7<<8) = 0x3700.
            RTCvalue1 = (DateTime.Now.Minute / 10 << 12) + ((DateTime.Now.Minute % 10) << 8);
            MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog); //nastaveni RTCST
            System.Threading.Thread.Sleep(500);
            MODBUS.WriteFunction(0x01, 0x0031, (ushort)RTCvalue1, TbLog);
            System.Threading.Thread.Sleep(500);

            // Weekday in the high byte and the hour as two BCD digits in the low byte: Tuesday at
            // hour 14 gives (2<<8)+(1<<4)+4 = 0x0214.
            RTCvalue2 = (den << 8) + ((DateTime.Now.Hour / 10 << 4) + DateTime.Now.Hour % 10);
            MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog); //nastaveni RTCST
            System.Threading.Thread.Sleep(500);
            MODBUS.WriteFunction(0x01, 0x0032, (ushort)RTCvalue2, TbLog);
            System.Threading.Thread.Sleep(500);

            // Month as two BCD digits in the high byte and day of month as two BCD digits in the
            // low byte.
            RTCvalue3 = (DateTime.Now.Month / 10 << 12) + ((DateTime.Now.Month % 10) << 8) + ((DateTime.Now.Day / 10 << 4) + DateTime.Now.Day % 10);
            MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog); //nastaveni RTCST
            System.Threading.Thread.Sleep(500);
            MODBUS.WriteFunction(0x01, 0x0033, (ushort)RTCvalue3, TbLog);
            System.Threading.Thread.Sleep(500);

            // Years since 2000 as two BCD digits in the low byte; the high byte stays zero.
            RTCvalue4 = (((DateTime.Now.Year - 2000) / 10 << 4)) + ((DateTime.Now.Year - 2000) % 10);
            MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog); //nastaveni RTCST
            System.Threading.Thread.Sleep(500);
            MODBUS.WriteFunction(0x01, 0x0034, (ushort)RTCvalue4, TbLog);
            System.Threading.Thread.Sleep(500);

            // Node 1 gets its green colour here, not from a step of its own in Test.
            treeView1.Nodes[1].BackColor = System.Drawing.Color.LightGreen;
            treeView1.Refresh();

            string value1 = "";
            string value2 = "";
            string value3 = "";
            string value4 = "";

            System.Threading.Thread.Sleep(2000);
            #region Čtení RTC  
            MODBUS.ReadFunction(0x01, 0x0031, TbLog, ref values);
            // Readback decodes each byte as two BCD digits: 0x3700 gives seconds 0 from the low
            // byte and minutes 37 from the high byte.
            double setsec = ((values[0] & 0x0f) + (((values[0] & 0xf0) >> 4) * 10));
            value1 = setsec.ToString().PadLeft(2, '0');
            double setmin = (((values[0] & 0x0f00) >> 8) + (((values[0] & 0xf000) >> 12) * 10));
            value2 = setmin.ToString().PadLeft(2, '0');

            MODBUS.ReadFunction(0x01, 0x0032, TbLog, ref values);
            // Following the write layout, setday holds the hour from register 0x32 and
            // setdayinweek its weekday byte; below, setmont takes the day and setyear the month
            // from 0x33, and settimer the year from 0x34.
            double setday = ((values[0] & 0x0f) + (((values[0] & 0xf0) >> 4) * 10));
            value3 = setday.ToString().PadLeft(2, '0');
            double setdayinweek = (((values[0] & 0x0f00) >> 8) + (((values[0] & 0xf000) >> 12) * 10));

            MODBUS.ReadFunction(0x01, 0x0033, TbLog, ref values);
            double setmont = ((values[0] & 0x0f) + (((values[0] & 0xf0) >> 4) * 10));
            double setyear = (((values[0] & 0x0f00) >> 8) + (((values[0] & 0xf000) >> 12) * 10));

            MODBUS.ReadFunction(0x01, 0x0034, TbLog, ref values);
            double settimer = ((values[0] & 0x0f) + (((values[0] & 0xf0) >> 4) * 10));

            if (setdayinweek == 1)
            {
                value4 = "Monday";
            }
            else if (setdayinweek == 2)
            {
                value4 = "Tuesday";
            }
            else if (setdayinweek == 3)
            {
                value4 = "Wednesday";
            }
            else if (setdayinweek == 4)
            {
                value4 = "Thursday";
            }
            else if (setdayinweek == 5)
            {
                value4 = "Friday";
            }
            else if (setdayinweek == 6)
            {
                value4 = "Saturday";
            }
            else if (setdayinweek == 7)
            {
                value4 = "Sunday";
            }

            // Printed as hour:minute:second, the weekday name, then day.month. and 2000 plus the
            // two-digit year.
            Writeprotocol("SET RTC", Convert.ToString(value3 + ":" + value2 + ":" + value1 + " " + value4 + " ") + Convert.ToString(setmont.ToString() + "." + setyear.ToString() + ".") + Convert.ToString(2000 + settimer), "OK");
            Writelog("SET RTC:" + Convert.ToString(value3 + ":" + value2 + ":" + value1 + " " + value4 + " ") + Convert.ToString(setmont.ToString() + "." + setyear.ToString() + ".") + Convert.ToString(2000 + settimer));
            #endregion
            // Writing 0 to unit 2 register 0x0a cuts the board's supply; the five-second pause
            // afterwards is part of the elapsed time TestRTC expects.
            MODBUS.WriteFunction(0x02, 0x0a, 0x0000, TbLog);
            Writelog("Odpojeno napájení.");
            System.Threading.Thread.Sleep(5000);
        }
        #endregion

        #region TEST RTC  
        /// <summary>
        /// Restores power with 0x0080 on unit 2 register 0x0a, waits four seconds and reads
        /// registers 0x31–0x34. It passes when more than 8 and fewer than 25 seconds have been
        /// counted since SetRTC wrote zero seconds, the minute byte is unchanged, and 0x32–0x34
        /// match RTCvalue2–4 exactly. SetRTC's pauses sum to about 14.5 s between the minute write
        /// and this read (3.5 s of paced writes, 2 s, 5 s, then 4 s here), plus Modbus time.
        /// </summary>
        private bool TestRTC(TreeNode node)
        {
            MODBUS.WriteFunction(0x02, 0x0a, 0x0080, TbLog);
            Writelog("Připojeno AC 24V");
            System.Threading.Thread.Sleep(4000);

            #region Čtení RTC
            MODBUS.ReadFunction(0x01, 0x0031, TbLog, ref values);
            ushort actsec = values[0];
            MODBUS.ReadFunction(0x01, 0x0032, TbLog, ref values);
            ushort actdayinweek = values[0];
            MODBUS.ReadFunction(0x01, 0x0033, TbLog, ref values);
            ushort actday = values[0];
            MODBUS.ReadFunction(0x01, 0x0034, TbLog, ref values);
            ushort actmonth = values[0];



            string value1 = "";
            string value2 = "";
            string value3 = "";
            string value4 = "";

            double act3sec = ((actsec & 0x0f) + (((actsec & 0xf0) >> 4) * 10));
            value1 = act3sec.ToString().PadLeft(2, '0');
            value2 = ((double)((((actsec & 0x0f00) >> 8) + (((actsec & 0xf000) >> 12) * 10)))).ToString().PadLeft(2, '0');

            value3 = ((double)(((actdayinweek & 0x0f) + (((actdayinweek & 0xf0) >> 4) * 10)))).ToString().PadLeft(2, '0');
            double act3day = (((actdayinweek & 0x0f00) >> 8) + (((actdayinweek & 0xf000) >> 12) * 10));

            double act2day = ((actday & 0x0f) + (((actday & 0xf0) >> 4) * 10));
            double act2sec = (((actday & 0x0f00) >> 8) + (((actday & 0xf000) >> 12) * 10));

            double act3mont = ((actmonth & 0x0f) + (((actmonth & 0xf0) >> 4) * 10));
            #endregion
            if (act3day == 1)
            {
                value4 = "Monday";
            }
            else if (act3day == 2)
            {
                value4 = "Tuesday";
            }
            else if (act3day == 3)
            {
                value4 = "Wednesday";
            }
            else if (act3day == 4)
            {
                value4 = "Thursday";
            }
            else if (act3day == 5)
            {
                value4 = "Friday";
            }
            else if (act3day == 6)
            {
                value4 = "Saturday";
            }
            else if (act3day == 7)
            {
                value4 = "Sunday";
            }

            // The low byte of RTCvalue1 is always 0, so rozdil is simply the decoded seconds: a
            // reading of 0x3714 gives 14, which passes.
            int rozdil = (int)(act3sec - (RTCvalue1 & (0xff)));

            #region Vyhodnoceni testu RTC
            // A minute rollover during the wait changes the high byte and fails the test even when
            // the seconds fit; Test then retries once with a fresh SetRTC.
            if ((rozdil > 8) && (rozdil < 25) &&
                ((actsec & 0xff00) == (RTCvalue1 & 0xff00)) &&
                (actdayinweek == RTCvalue2) &&
                (actday == RTCvalue3) &&
                (actmonth == RTCvalue4))
            {
                // Same layout as SetRTC's line: value3 is the hour, act2day the day, act2sec the
                // month and act3mont the year.
                Writelog("Test RTC " + Convert.ToString(value3 + ":" + value2 + ":" + value1 + " " + value4 + " ") + Convert.ToString(act2day.ToString() + "." + act2sec.ToString() + ".") + Convert.ToString(2000 + act3mont) + "| OK |");
                Writeprotocol("RTC", Convert.ToString(value3 + ":" + value2 + ":" + value1 + " " + value4 + " ") + Convert.ToString(act2day.ToString() + "." + act2sec.ToString() + ".") + Convert.ToString(2000 + act3mont), "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
                node.Checked = false;
                treeView1.Refresh();

                return true;
            }
            else
            {
                Writelog("Test RTC " + Convert.ToString(value3 + ":" + value2 + ":" + value1 + " " + value4 + " ") + Convert.ToString(act2day.ToString() + "." + act2sec.ToString() + ".") + Convert.ToString(2000 + act3mont) + "| ERROR |");
                Writeprotocol("RTC", Convert.ToString(value3 + ":" + value2 + ":" + value1 + " " + value4 + " ") + Convert.ToString(act2day.ToString() + "." + act2sec.ToString() + ".") + Convert.ToString(2000 + act3mont), "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                treeView1.Refresh();
                node.Checked = false;
                return false;
            }
            #endregion
        }
        #endregion

        #region  Set Address
        /// <summary>
        /// Assigns the board's hardware address from the server. If board info shows an address
        /// already assigned, the operator may release it; refusing records an error and jumps to
        /// end. The address query for the order item then answers either "false", which keeps the
        /// default with id "0" and a grey node, or a second line "id;value;text". In that case a
        /// start bit is mask-set in unit 1 register 0x03 and the value is mask-written with 0x00ff
        /// into register 0x04.
        /// </summary>
        private void SetAddress(TreeNode node)
        {
            #region Precteni aktualniho stavu desky
            //přečte aktuálně informace o konkrétní desce(AT nejde do Exchange, ale ptá se managementu na informace) a pokusí si nastavit HW adresu
            // pokud je HW adresa na desce pžřiřazena, zeptá se jestli je chce uvolnit. pokud ano zavola funkci na uvolneni HW adresy z desky
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(new char[] { ';' });

            #region Uvolneni adresy
            if (rozdelenaradka[4] != "0")
            {
                DialogResult dialogresult = MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5] + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", MessageBoxButtons.YesNo);
                if (dialogresult == DialogResult.Yes)
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
                    Writelog("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber);
                    Writelog(datafromserver[0]);
                    // The release counts as done when the first field contains "ok" in any letter
                    // case; the node goes back to grey before the new address is set.
                    if (rozdelenaradka[0].ToLower().Contains("ok"))
                    {
                        Writelog("Smazání přiřazené adresy: " + rozdelenaradka[0]);
                        node.BackColor = System.Drawing.Color.LightGray;
                    }
                    else
                    {
                        Writelog("Smazání přiřazené adresy neproběhlo. " + rozdelenaradka[0]);
                        ShowError("Smazání přiřazené adresy neproběhlo.\r\n" + rozdelenaradka[0]);
                    }
                }
                else
                {
                    // Refusing the release records an error and skips the assignment; the node is
                    // still unchecked at end.
                    ShowError("DPS již obsahuje přiřazenou adresu!" + rozdelenaradka[5]);
                    goto end;
                }
            }
            #endregion

            #region Nastaveni adresy
            //posleme serveru pozadavek na adresu pro kus jedna - vratí se null pokud off, nebo vratí adresu
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
            if (rozdelenaradka[0] == "false")
            {
                ADDRESSid = "0";
                ADDRESSvalue = "default";
                Writelog("Set address: default");
                node.BackColor = System.Drawing.Color.LightGray;
            }
            else
            {
                rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
                ADDRESSid = rozdelenaradka[0];
                ADDRESSvalue = rozdelenaradka[1];

                MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog); //nastveni RTCST = START
                System.Threading.Thread.Sleep(1000);

                // Convert.ToUInt16 reads the value as decimal text.
                ushort adresa3 = System.Convert.ToUInt16(ADDRESSvalue);
                MODBUS.MaskWriteFunction(0x01, 0x0004, 0x00ff, adresa3, TbLog);//nastavení HW adresy 1/0
                System.Threading.Thread.Sleep(1000);


                Writelog("Now set address: " + ADDRESSvalue + " " + rozdelenaradka[2]);
                Writeprotocol("ADDRESS", "Set address: " + ADDRESSvalue + " " + rozdelenaradka[2], "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
            }
            #endregion
            #endregion

        end:
            node.Checked = false;
        }
        #endregion

        #region Parametrizace
        /// <summary>
        /// Writes the order item's register list to the board through unit 1, then bit 0 of
        /// register 0x03 is mask-set and the final register write is repeated. Write failures are
        /// retried and then thrown; the catch below reports them through ShowError and turns the
        /// node red. When no list exists, the node stays grey and no error is recorded.
        /// </summary>
        private void UploadParametrizace(TreeNode node)
        {
            #region Zpracování parametrizace z ze serveru
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            ushort registr = 0; //1BSP - zvolit typ (2 byte registr reg_md 
            ushort valueshex = 0; //1BSP - pole hodnot, dáme do nej 2byte hodnoty z managementu(parametrizacniho souboru --> desku a vratime vysledek (pokud se to zapise tak OK, pokud se to nezapise,neco je name spatne) bud jeden ok nebo valueOK - pole od 0 do 10
            string[] rozdelenov;
            int i = 0;
            // Retry counters: y serves every register write and is never reset, so the whole list
            // gets three retries in total; i covers the closing sequence.
            int y = 0;
            try
            {
                if (datafromserver[0] != "false")
                {
                    Writelog("Počet parametrů: " + datafromserver.Length.ToString());
                    for (ushort i2 = 0; i2 < datafromserver.Length; i2++)
                    {
                        if (datafromserver[i2] == "") continue;
                        rozdelenov = datafromserver[i2].Split(new char[] { ';' });
                        rozdelenov[1] = rozdelenov[1].Replace("\t", ""); //kvuli informacnim hlaskam v parametrizacnim souboru pro lidi
                        // Each line is "register;value", and the register written is field 0 plus
                        // one: "9;0x1F" writes 31 into register 10. A value containing "0x" is
                        // parsed as hex, anything else as decimal.
                        registr = Convert.ToUInt16(Convert.ToInt16(rozdelenov[0]) + 1);

                        if (rozdelenov[1].Contains("0x"))
                        {
                            valueshex = Convert.ToUInt16(rozdelenov[1].Replace("0x", ""), 16);
                        }
                        else
                        {
                            valueshex = Convert.ToUInt16(rozdelenov[1], 10);
                        }

                        // Zde se zapisuje 2 byteový registr pdole manageementu =1 BSP registrydle managementu=valueshex
                        start:
                        MODBUS.WriteFunction(0x01, registr, valueshex, TbLog);
                        // A failed write retries the same register from the start label; once y
                        // reaches 3, the Modbus status text is thrown as an ArgumentException.
                        if (!MODBUS.writeerror)
                        {
                            Writelog("Parametrizace - REG: " + registr.ToString() + " VALUE: " + valueshex.ToString() + "(0x" + valueshex.ToString("X2") + ") - OK");
                            Writeprotocol("PARAM", registr.ToString() + " VALUE: " + valueshex.ToString() + "(0x" + valueshex.ToString("X2") + ")", "OK");
                        }
                        else
                        {
                            Writelog("Parametrizace - REG: " + registr.ToString() + " VALUE: " + valueshex.ToString() + "(0x" + valueshex.ToString("X2") + ") - ERROR");
                            Writeprotocol("PARAM", registr.ToString() + " VALUE: " + valueshex.ToString() + "(0x" + valueshex.ToString("X2") + ")", "ERROR");
                            if (y < 3) { y++; goto start; }
                            else { throw new System.ArgumentException(MODBUS.modbusStatus, "Error"); }
                        }
                    }

                    #region Zapis CRC
                    // After the list, bit 0 of register 0x03 is mask-set and the last register and
                    // value are written once more; a failure in either retries from start1, up to
                    // three retries in total, and then throws.
                    start1:
                    MODBUS.MaskWriteFunction(0x01, 0x0003, 0x0001, 0x0001, TbLog);//zápis crc do bitu 0 registru s addresou v parametrizacním souboru - STRAT registr
                    if (MODBUS.writeerror)
                    {
                        if (i < 3)
                        {
                            i++;
                            goto start1;
                        }
                        throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                    }

                    MODBUS.WriteFunction(0x01, registr, valueshex, TbLog);
                    if (!MODBUS.writeerror)
                    {

                    }
                    else
                    {
                        if (i < 3)
                        {
                            i++;
                            goto start1;
                        }
                        throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                    }

                    #endregion
                    Writelog("Parametrizace: Nahrán parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nahrán parametrizační soubor.", "OK");
                    node.BackColor = System.Drawing.Color.LightGreen;
                }
                else
                {
                    Writelog("Parametrizace: Nebyl nalezen žádný parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nebyl nalezen žádný parametrizační soubor", "X");
                    node.BackColor = System.Drawing.Color.LightGray;
                }
            }
            catch (Exception ex)
            {
                Writeprotocol("PARAM:", "Chyba při nahrávání parametrizačního souboru!", "ERROR");
                ShowError("Chyba při nahrávání parametrizačního souboru!\r\n" + ex.ToString());
                node.BackColor = System.Drawing.Color.Red;
            }
            node.Checked = false;
            #endregion
        }
        #endregion

        #region Evidence   
        private void Evidence(string idvyrobku)
        {
            if (error == false)
            {
                //posleme serveru pozadavek, že deska je napsana a je v PASSing
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps" + "&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWid, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                if (datafromserver[0] == ("OK;" + DPSmainserialnumber))
                {
                    Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");

                    // Here the first button means "Netisknout" (case 1) and the third "Vytisknout"
                    // (case 3), the reverse of ShowError's label dialog. Declining, or any other
                    // answer, sets printlabel to false, so later boards on this form are not
                    // asked.
                    if (printlabel)
                    {
                        Beep(1);
                        FormWhatDoNext textforlabel = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, ""); textforlabel.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                {
                                    printlabel = false;
                                    break;
                                }
                            case 3:
                                {
                                    // The pass label carries the fixture name, module id with
                                    // address, operator, current time and serial.
                                    string line1 = "Otestovano na: " + FormStart.kazetaNAME;
                                    string line2 = "PN: " + FormStart.moduleID + " ADR: " + ADDRESSvalue;
                                    string line3 = "";
                                    string line4 = FormStart.uzivatelJmeno;
                                    string line5 = DateTime.Now.ToString();
                                    string line6 = DPSmainserialnumber;
                                    string line7 = "DPSSN: " + DPSmainserialnumber;
                                    string line8 = "TESTED";
                                    string line9 = "1";
                                    string line10 = FormStart.printerNAME;
                                    PrintLabelviamng PL = new PrintLabelviamng();
                                    PL.Print(line1, line2, line3, line4, line5, line6, line7, line8, line9, line10);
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
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("FW", " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "ERROR");
                }
            }
        }
        #endregion

        #region  Srovnání desky a adresy
        bool Vhodnadeska(string idvyrobku)
        {
            try
            {
                //chci komponenty vyrobku
                string[] komp = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                komp[0] = "";

                //chci FW vyrobku
                string[] fwlist = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                fwlist[0] = "";

                //chci znat info o desce - jakou ma ozn desku a sn
                string[] moje = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + FormStart.qrcode, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                moje[0] = "";

                foreach (string s in komp)
                {
                    if (s != "")
                    {
                        if (s.Split(new char[] { ';' })[0] == moje[1].Split(new char[] { ';' })[1])
                        {
                            Writelog("Načtena vhodná DPS: SN " + FormStart.qrcode);
                            return true;
                        }
                    }
                }

                // No match: every component whose field 1 equals field 6 of the first firmware
                // line calls ShowError naming the required board; if none does, false comes back
                // without any ShowError.
                foreach (string s in komp)
                {
                    if (s != "")
                    {
                        if (s.Split(new char[] { ';' })[1] == fwlist[1].Split(new char[] { ';' })[6])
                        {
                            ShowError("Načtena nevhodná deska\r\nMusí být použita deska: " + fwlist[1].Split(new char[] { ';' })[6]);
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
        #endregion

        #region Nahrávání FW pomocí RENESAS E1
        #region Nahrání Final FW PRO SEM
        /// <summary>
        /// Programs the final firmware. FindFWs must succeed first, filling FormStart.FW and DPSID,
        /// and then the server must allow programming. The programmer adapter is switched on
        /// through unit 2, the RenesasE1 helper finds the firmware for PROCname, a copy goes to the
        /// temp folder, and the first .rpj project under the firmware's folder drives the upload.
        /// Returns false only when the firmware list is missing or the board is refused; a failed
        /// upload goes through ShowError and still returns true.
        /// </summary>
        private bool nahraniFinalE1(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {
                #region Lze Nahrat FW
                //chci znat zda muzu nahrat FW
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);

                if (datafromserver[0].Contains("error;1"))
                {
                    //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě oddělaná v dps_plossch"
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;2"))
                {
                    //chci prepsat fw ? 
                    Beep(1);
                    FormWhatDoNext WhatD = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete přeprogramovat tuto desku?", "Přeprogramovat", "", "Ne", "", Color.LightGreen, Color.LightGray, Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.Yellow, ""); WhatD.ShowDialog();
                    int dialogresult = FormStart.returnvalue;
                    switch (dialogresult)
                    {
                        case 1:
                            {
                                //muzu prepsat FW deska - galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=639013&id_zamestnance=1022
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writeprotocol("MAN", "Uvolnit desku k programování ? ", "?");
                                if ((datafromserver[0].Contains("OK")) && (datafromserver[0] != null))
                                {
                                    break;
                                }
                                else
                                {
                                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                    return false;
                                }
                            }
                        // Case 3 is the "Ne" button and refuses the board; any other value, like a
                        // successful release, goes on to programming.
                        case 3: { return false; }
                        default: { break; }
                    }
                }
                else if (datafromserver[0].Contains("error;3"))
                {
                    //Deska je plna a chci ji pouzit
                    Beep(1);                    
                    FormWhatDoNext WhatD = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", "", "Ne", "", Color.LightGray, Color.LightGray, Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, ""); WhatD.ShowDialog();
                    int dialogresult = FormStart.returnvalue;
                    switch (dialogresult)
                    {
                        case 1:
                            {
                                //muzu prepsat FW deska - galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=639013&id_zamestnance=1022
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writeprotocol("MAN", "Uvolnit desku k programování ? ", "?");

                                if ((datafromserver[0].Contains("OK"))
                                    && (datafromserver[0] != null))
                                {
                                    break;
                                }
                                else
                                {
                                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                    return false;
                                }
                            }
                        case 3: { return false; }
                        default: { break; }
                    }
                }
                else if (datafromserver[0].Contains("error;4"))
                {
                    //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě evidovaná v vyroba_dps (pouze seriove cislo nebo nahrane FW)"
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;5"))
                {
                    //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě oddělaná v dps_p_ploschich"
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;6"))
                {
                    //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě oddělaná v dps_p_ploschich"
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;"))
                {
                    //nelze nahrat, trebapovuji opravit v databazi - "DPS neni ještě oddělaná v dps_plossch"
                    ShowError(datafromserver[0].Replace("error;", ""));
                    return false;
                }

                //Do teto chvile otevrit adapter na pripojeni Renasas E1 + prehmazat procesor
                MODBUS.MaskWriteFunction(0x02, 0x0a, 0x0008, 0x0008, TbLog);
                // The adapter was switched just above by a mask write of 0x0008 on unit 2 register
                // 0x0a; by the logs, the same register also switches AC power, so the later (0xff,
                // 0x00) mask write disconnects both.
                Writelog("Programmer adapter connected to processor.");

                Writelog("Final FW: programming...");
                Application.DoEvents();

                RenesasE1 RE1 = new RenesasE1();
                RE1.FoundFW(PROCname);

                //Ulozime si adresu kde lezi FW z managementu
                FWid = FormStart.FW[0, 3];

                // FWid comes from the first firmware row, independent of which file the helper
                // reports in lastfirmware.
                FWfile = RE1.lastfirmware;

                Writelog("Final FW: " + RE1.lastfirmware);
                Writelog("Final FW ID: " + FWid);

                //kopirujeme na C:\Pracovni\AT\Tempfiles
                System.IO.File.Copy(RE1.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + System.IO.Path.GetFileName(RE1.lastfirmware), true);
                Writelog("Copy FW to temp. OK ");

                string path = System.IO.Path.GetDirectoryName(RE1.lastfirmware);
                //hledat soubor s pripojkou rpj
                string[] files = System.IO.Directory.GetFiles(path, "*.rpj", System.IO.SearchOption.AllDirectories);

                // The upload uses the copy in the temp folder, but the .rpj project is searched in
                // the firmware's original folder and all its subfolders. The first entry
                // Directory.GetFiles returns is taken, so at least one .rpj file must exist there.
                string RPJFile = files[0];
                Writelog("RPJ file: " + RPJFile);
                Writelog("Uploading FW ... ");

                //program FW  pomoci renesas E1
                RE1.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(RE1.lastfirmware), RPJFile, RE1.procesortype);

                //Kill renesas + kontrola zda probehlo spravne
                KillProcess killWerFault = new KillProcess("WerFault");

                KillProcess killRFP = new KillProcess("RFP");

                // The helper's log is appended to the protocol box, and the whole protocol text is
                // then searched for "Autoprocedure(E.P) PASS"; exitcode is set from that search.
                TbProtokol.AppendText(DateTime.Now.ToString() + " E1: " + RE1.GetLog() + "\r\n");

                if (TbProtokol.Text.Contains("Autoprocedure(E.P) PASS"))
                {
                    RE1.exitcode = 0;
                }
                else
                {
                    RE1.exitcode = 1;
                }

                #region Pokud nenahrajeme FW napise chybu
                if (RE1.exitcode == 0)
                {
                    Writeprotocol("FINAL FW", "Nahrán finální FW: " + RE1.lastfirmware, "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;                    
                }
                else
                {
                    Writeprotocol("FINAL FW", "Nenahrán finální FW: " + RE1.lastfirmware, "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;                    
                    ShowError("Upload final FW - ERROR");
                }
                #endregion

                //power off
                //1BSP odpojime vlozeni adapteru na programovani a resetovak
                //1BSP adapter odpojime, ... 

                //**************************************
                //1BSP vse skoncilo, nebo chceme da alsiho testovani
                //**************************************
                MODBUS.MaskWriteFunction(0x02, 0x0a, 0xff, 0x00, TbLog);
                // By the logs, the mask write just above disconnects adapter and power. Two
                // seconds later, 0x0080 on the same register restores AC power, and 13 s are
                // allowed for the module to restart before the next step talks to it.
                Writelog("Renesas E1 disconnected...");
                Writelog("Power disconnected...");
                System.Threading.Thread.Sleep(2000);

                //power on                
                MODBUS.WriteFunction(0x02, 0x0a, 0x0080, TbLog);
                Writelog("AC Power connected...");
                Writelog("Wait for module start...");
                Application.DoEvents();
                System.Threading.Thread.Sleep(13000);
                Writelog("Module restarted...");

                treeView1.Refresh();
                Application.DoEvents();

                return true;
                #endregion
            }
            else return false;
        }
        #endregion
        #endregion                  

        #endregion

        /// <summary>
        /// Sounds the fixture beeper by writing 0x0500 and then 0 to unit 2 register 0x0d, with 200
        /// ms after each write, so three beeps take about 1.2 s; a count of zero or less does
        /// nothing.
        /// </summary>
        private void Beep(int pocetpipnuti)
        {
            for (int i = 0; i < pocetpipnuti; i++)
            {
                MODBUS.WriteFunction(0x02, 0x0d, 0x0500, TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(0x02, 0x0d, 0x0000, TbLog);
                System.Threading.Thread.Sleep(200);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The order of the eleven tree nodes fixes the indexes Test uses: 0 Min
        /// Power, 1 Test battery, 2 Upload FW, 3 Test DI, 4 Test DO, 5 Test AO, 6 Test UC RS485, 7
        /// Test LED, 8 RTC, 9 Set register list, 10 Set address. Inserting or reordering nodes
        /// changes which step each checkbox controls. The method also wires Load to FormMain_Load
        /// and FormClosed to Form_FormClosed.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Min Power");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Test battery");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Upload FW");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Test DI");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Test DO");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Test AO");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Test UC RS485");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Test LED");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("RTC");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Set register list");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Set address");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormA10_FCR013));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).BeginInit();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(366, 213);
            this.TbLog.TabIndex = 3;
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Checked = true;
            treeNode1.Name = "Node0";
            treeNode1.Text = "Min Power";
            treeNode2.Checked = true;
            treeNode2.Name = "Node0";
            treeNode2.Text = "Test battery";
            treeNode3.Checked = true;
            treeNode3.Name = "Node1";
            treeNode3.Text = "Upload FW";
            treeNode4.Checked = true;
            treeNode4.Name = "Node0";
            treeNode4.Text = "Test DI";
            treeNode5.Checked = true;
            treeNode5.Name = "Node2";
            treeNode5.Text = "Test DO";
            treeNode6.Checked = true;
            treeNode6.Name = "Node0";
            treeNode6.Text = "Test AO";
            treeNode7.Checked = true;
            treeNode7.Name = "Node0";
            treeNode7.Text = "Test UC RS485";
            treeNode8.Checked = true;
            treeNode8.Name = "Node0";
            treeNode8.Text = "Test LED";
            treeNode9.Checked = true;
            treeNode9.Name = "Node1";
            treeNode9.Text = "RTC";
            treeNode10.Checked = true;
            treeNode10.Name = "Node0";
            treeNode10.Text = "Set register list";
            treeNode11.Checked = true;
            treeNode11.Name = "Node0";
            treeNode11.Text = "Set address";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8,
            treeNode9,
            treeNode10,
            treeNode11});
            this.treeView1.Scrollable = false;
            this.treeView1.Size = new System.Drawing.Size(367, 287);
            this.treeView1.TabIndex = 0;
            // 
            // TbProtokol
            // 
            this.TbProtokol.AcceptsTab = true;
            this.TbProtokol.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbProtokol.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbProtokol.Location = new System.Drawing.Point(0, 0);
            this.TbProtokol.Multiline = true;
            this.TbProtokol.Name = "TbProtokol";
            this.TbProtokol.Size = new System.Drawing.Size(414, 213);
            this.TbProtokol.TabIndex = 0;
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer4.Location = new System.Drawing.Point(0, 0);
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer4.Panel1
            // 
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
            // 
            // splitContainer4.Panel2
            // 
            this.splitContainer4.Panel2.Controls.Add(this.splitContainer6);
            this.splitContainer4.Size = new System.Drawing.Size(784, 504);
            this.splitContainer4.SplitterDistance = 287;
            this.splitContainer4.TabIndex = 6;
            // 
            // splitContainer5
            // 
            this.splitContainer5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer5.Location = new System.Drawing.Point(0, 0);
            this.splitContainer5.Name = "splitContainer5";
            // 
            // splitContainer5.Panel1
            // 
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
            this.splitContainer5.Size = new System.Drawing.Size(784, 287);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
            // 
            // splitContainer6
            // 
            this.splitContainer6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer6.Location = new System.Drawing.Point(0, 0);
            this.splitContainer6.Name = "splitContainer6";
            // 
            // splitContainer6.Panel1
            // 
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            // 
            // splitContainer6.Panel2
            // 
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 213);
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormA10_FCR013
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormA10_FCR013";
            this.Text = "FormFCR013";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel1.PerformLayout();
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
