/*
 * Runs one test station cycle for a board: scan the serial number, power the board, poll for the
 * start signal, run a fixed sequence of tests, record the result on the server and wait for the
 * board to be removed. Start reads the serial number, configures a Rigol DP832A supply over LAN
 * SCPI, opens the Modbus master and enables the ReadStart timer. ReadStart_Tick runs Test once
 * register 19 drops below 50. EndTest enables ReadEnd, whose tick waits for that register to rise
 * above 50 and then asks what to do next. The error flag, the values buffer, the serial port SP1
 * and the server reply array are shared by all steps. ShowError acts only on the first failure of
 * a cycle and unchecks every node, so later steps are skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ESG.Drivers.SscpClient;
using Modbus_Poll_CS;
using scpioverlan;
using System.Net.NetworkInformation;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System.IO;
using System.Xml.Serialization;
using WinSCP;
using System.Linq;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using System.Reflection.Emit;

namespace AutoTester3
{
    public partial class FormA4_CSC : Form
    {
        /// <summary>
        /// Set by ShowError on the first failure of a cycle and cleared at the start of Test. Once
        /// set, later ShowError calls do nothing and Evidence does not record the board; it also
        /// picks the branch taken in EndTest and ReadEnd_Tick.
        /// </summary>
        private Boolean error;
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private LANSCPI RIGOLDP832A = new LANSCPI();
        private modbus MODBUS = new modbus();
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// One-register buffer shared by every Modbus read and mask write. After
        /// ModbusMaskWriteFunction it holds the value just written, so callers read it only right
        /// after ModbusReadFunction.
        /// </summary>
        private UInt16[] values = new UInt16[1];
        /// <summary>
        /// Serial number scanned in Start; it keys every server request, the protocol and log
        /// upload, and the labels for the current board.
        /// </summary>
        String DPSmainserialnumber;
        /// <summary>
        /// No method of this form assigns it, so the pass label in Evidence prints "-".
        /// </summary>
        String DPSADDRESS = "-";
        /// <summary>
        /// Filled by FindFWs from the last firmware row of the server reply; DPSname goes on the
        /// pass label and DPSID into the programming-availability query.
        /// </summary>
        String DPSname;
        String DPSID;
        /// <summary>
        /// Path of the last firmware file handed to a programmer; Evidence strips two folder
        /// prefixes from it for the label.
        /// </summary>
        String uploadedFWfile;
        /// <summary>
        /// Sent as the addressing id in the Evidence record; no method of this form changes it from
        /// "0".
        /// </summary>
        String addressID = "0";
        /// <summary>
        /// Once the operator declines the pass label, this stays false and the label prompt is not
        /// shown again for later boards in this form instance, because only the print choice sets
        /// it back to true.
        /// </summary>
        Boolean printlabel = true;
        /// <summary>
        /// Lines of the most recent server reply, split on CRLF or LF. FindFWs, Start, UploadChip
        /// and Evidence each overwrite it; only FindFWs reads past index 0.
        /// </summary>
        String[] datafromserver;
        String[] rozdelenaradka;
        /// <summary>
        /// Comma-separated ids of the firmware uploaded in this cycle, with a trailing comma that
        /// Evidence trims; Start resets it for each board.
        /// </summary>
        string uploadedFW;
        /// <summary>
        /// Remaining reopen-fixture prompts in TestConnection; reset to 2 at each call.
        /// </summary>
        int opakovat = 2;


        public FormA4_CSC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starting the first cycle from Load makes the scan dialog appear as soon as the form
        /// opens.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }
        /// <summary>
        /// Lets the barcode dialog's close handler run BarCodeReadEnd through Invoke on the thread
        /// that owns this form.
        /// </summary>
        private delegate void BarCodeEnd();
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            Invoke(new BarCodeEnd(this.BarCodeReadEnd));
        }

        /// <summary>
        /// Polls every 500 ms (ReadStart.Interval). ModbusReadFunction sends register 19 as
        /// zero-based address 18. A value below 50 stops polling before Test runs, because Test
        /// blocks the UI thread while calling DoEvents, and a live timer would tick into it again.
        /// A value of 50 or more only refreshes the waiting line with the current reading.
        /// </summary>
        private void ReadStart_Tick(object sender, EventArgs e)
        {
            ModbusReadFunction(2, 19);
            if (!MODBUS.readerror)
            {
                if (values[0] < 50)
                {
                    ReadStart.Enabled = false;
                    TbLog.Clear();
                    TbLog.Refresh();
                    Test();
                }
                else
                {
                    TbLog.Clear();
                    TbLog.Refresh();
                    TbLog.Text = DateTime.Now.ToString() + ": Vložte DPS... (" + values[0].ToString() + ") \r\n";
                }
            }
            else
            {
                // On a failed read ModbusReadFunction has already called ShowError, so this line
                // only replaces the log text and polling continues.
                TbLog.Text = DateTime.Now.ToString() + ": Master module not communicate! \r\n";
            }
        }

        /// <summary>
        /// Runs every 3000 ms after EndTest. Both branches wait for register 19 to rise above 50
        /// and then ask what to do next. Choice 1 starts a new cycle, 2 marks mechanical work and
        /// closes the form, and 3 closes it. Choice 4, or any other value, keeps the form open with
        /// no timer running.
        /// </summary>
        private void ReadEnd_Tick(object sender, EventArgs e)
        {
            if (error)
            {
                // The timer is stopped while the modal window is open so that ticks cannot stack
                // more windows, then restarted. While the register is not yet above 50, the next
                // tick shows the window again.
                ReadEnd.Enabled = false;
                FormRemoveBadPCB newform = new FormRemoveBadPCB();
                newform.ShowDialog();
                ReadEnd.Enabled = true;
                ModbusReadFunction(2, 19);
                if (!MODBUS.readerror)
                {
                    if (values[0] > 50)
                    {
                        newform.Close();
                        ReadEnd.Enabled = false;
                        // In this error branch the second choice has empty text, unlike the dialog
                        // in the branch below.
                        FormWhatDoNext wtd = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                        wtd.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                Start();
                                break;
                            case 2:
                                FormStart.work = "mechanical";
                                this.Close();
                                break;
                            case 3:
                                FormStart.work = "";
                                this.Close();
                                break;
                            case 4:
                                FormStart.work = "";
                                break;
                            default:
                                FormStart.work = "";
                                break;
                        }
                    }
                }
            }
            else
            {
                // Without an error no removal window is shown; each tick just checks whether the
                // register has passed 50.
                ModbusReadFunction(2, 19);
                if (!MODBUS.readerror)
                {
                    if (values[0] > 50)
                    {
                        ReadEnd.Enabled = false;
                        FormWhatDoNext wtd = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "Mechanická výroba", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                        wtd.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                Start();
                                break;
                            case 2:
                                FormStart.work = "mechanical";
                                this.Close();
                                break;
                            case 3:
                                FormStart.work = "";
                                this.Close();
                                break;
                            case 4:
                                FormStart.work = "";
                                break;
                            default:
                                FormStart.work = "";
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches both supply outputs off and returns the instrument to local control before the
        /// Modbus port is closed, so the fixture is left unpowered when the form closes.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            RIGOLDP832A.writeLine(":SYST:LOC\r\n");

            MODBUS.Close();
        }

        /// <summary>
        /// Handles a rescanned barcode. A six-character code is logged, and a header with that code
        /// and the time is placed in front of the protocol text. That text is then written to the
        /// front of &lt;SAVEDATA[21]&gt;\&lt;barcode&gt;.txt above a separator line. Any other
        /// non-empty value asks for a rescan and returns early; an empty or null code goes straight
        /// to enabling ReadEnd.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6) // (Přišel správný počet znaků)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    String tempstring = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tMXIO  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(tempstring);

                    // Reading the old file first and then rewriting it keeps the newest protocol
                    // at the top. If reading fails, for example because the file does not exist
                    // yet, the catch creates the file with only the current protocol.
                    try
                    {
                        String pokus = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder builder = new StringBuilder();
                        using (StreamReader sr = new StreamReader(pokus))
                        {
                            builder.AppendLine(TbProtokol.Text);
                            builder.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            builder.Append(sr.ReadToEnd());
                            sr.Close();
                        }
                        using (StreamWriter sw = new StreamWriter(pokus))
                        {
                            sw.Write(builder.ToString());
                        }
                    }
                    catch
                    {
                        String pokus = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter sw = new StreamWriter(pokus);
                        sw.WriteLine(TbProtokol.Text);
                        sw.Close();
                    }
                }
                else  //Přišlo blbost, rescan
                {
                    string title1 = "Rescan barcode! ";
                    string title2 = "Rescan barcode!";
                    MessageBoxButtons mbbuttons = MessageBoxButtons.OK;
                    DialogResult resultmsg;
                    //Show Messagebox
                    resultmsg = MessageBox.Show(title1, title2, mbbuttons);

                    // The dialog is shown modeless with the same close handler, so this method
                    // runs again for the new code; returning here keeps ReadEnd off until a
                    // six-character code arrives.
                    FormBarCode newform = new FormBarCode(6);
                    newform.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    newform.Show();
                    return;
                }
            }
            ReadEnd.Enabled = true;
        }

        /// <summary>
        /// Counts one use of the fixture on the server, clears the error flag, then runs the steps
        /// whose nodes are still checked, in node order. Because ShowError unchecks every node, the
        /// first failure skips all later steps. Evidence and EndTest run in every case, and
        /// DoEvents after each step lets tree colours and logs repaint while the UI thread is busy.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            error = false;

            if (treeView1.Nodes[0].Checked) { TestPower(treeView1.Nodes[0]); Application.DoEvents(); }
            if (treeView1.Nodes[1].Checked) { nahraniFinalRenesasE1(treeView1.Nodes[1]); Application.DoEvents(); }         //Upload test FW
            if (treeView1.Nodes[2].Checked) { TestSensorAI1(treeView1.Nodes[2]); Application.DoEvents(); }         //Test Sensor
            if (treeView1.Nodes[3].Checked) { TestSensorAI2(treeView1.Nodes[3]); Application.DoEvents(); }         //Test Sensor
            if (treeView1.Nodes[4].Checked) { TestShortcut(treeView1.Nodes[4]); Application.DoEvents(); }          //Test Shortcut
            if (treeView1.Nodes[5].Checked) { TestConnection(treeView1.Nodes[5]); Application.DoEvents(); }        //Test Connection
            Evidence(FormStart.moduleID);                                                                           //Evidence.
            Application.DoEvents();
            EndTest();
            Application.DoEvents();
        }

        /// <summary>
        /// Looks for firmware rows whose processor column contains a known processor type and whose
        /// designator column contains oznaceninaDPS. It then asks the server whether the board may
        /// be programmed and, if so, calls the programming method named in the processor table by
        /// reflection. The uploaded flag covers the whole call, so once one row is programmed, a
        /// later row that fails does not raise the not-uploaded error.
        /// </summary>
        private void UploadChip(String oznaceninaDPS, TreeNode node)
        {
            bool uploaded = false;
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int x = 0; x < FormStart.PROCESORTYPE.GetLength(0); x++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[x, 0]))  //Má hledaný fw zároveň vybraný procesor? Je správný podle netliststu? (včetně Raw, asm, tasking)
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            // The second column of the processor table holds the name of a method
                            // of this class; an empty entry means there is no automatic
                            // programming for that processor.
                            String programFunction = FormStart.PROCESORTYPE[x, 1];
                            Writelog("Programovací funkce: " + programFunction);

                            if (programFunction == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n " +
                                                "Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.",
                                                "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                                                MessageBoxDefaultButton.Button1);
                            }
                            else
                            {
                                // Without a scanned serial number nothing is programmed, and the
                                // check after this block reports the firmware as not uploaded.
                                if (DPSmainserialnumber != "" && DPSmainserialnumber != null)
                                {
                                    bool runUpload = true;
                                    // The first line of the reply is matched by code. error;1, 4,
                                    // 5 and 6 block the board, and error;2 and 3 offer to release
                                    // it with a second request. Any other error; is reported
                                    // through ShowError, OK; followed by the serial number allows
                                    // programming, and anything else skips programming without a
                                    // message.
                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                    Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                                    if (datafromserver[0].Contains("error;1"))
                                    {
                                        MessageBox.Show(
                                             datafromserver[0].Replace("error;", "") + "\r\n " +
                                             "Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                                             "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                                             MessageBoxDefaultButton.Button1);
                                        runUpload = false;
                                    }
                                    else if (datafromserver[0].Contains("error;2"))
                                    {
                                        DialogResult vysledek = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n " +
                                                                                "Chcete uvolnit desku pro nahrání nového FW?",
                                                                                "Uvolnit desku?", MessageBoxButtons.YesNo);

                                        if (vysledek == DialogResult.Yes)
                                        {
                                            // The release request carries the serial number and
                                            // operator but not the board id; only a reply
                                            // containing OK lets programming go ahead.
                                            String[] datafromserver2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver2[0] + "\r\n");
                                            if (datafromserver2[0].Contains("OK"))
                                            {
                                                //OK, nahrej FW
                                            }
                                            else
                                            {
                                                MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver2[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                                runUpload = false;
                                            }
                                        }
                                        else { runUpload = false; }
                                    }
                                    else if (datafromserver[0].Contains("error;3"))
                                    {
                                        DialogResult vysledek = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n " +
                                                                                "Chcete uvolnit desku pro nahrání nového FW?",
                                                                                "Uvolnit desku?", MessageBoxButtons.YesNo);

                                        if (vysledek == DialogResult.Yes)
                                        {
                                            String[] datafromserver3 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver3[0] + "\r\n");
                                            if (datafromserver3[0].Contains("OK"))
                                            {
                                                //OK, nahrej FW
                                            }
                                            else
                                            {
                                                MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver3[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                                runUpload = false;
                                            }
                                        }
                                        else { runUpload = false; }
                                    }
                                    else if (datafromserver[0].Contains("error;4"))
                                    {
                                        MessageBox.Show(
                                             datafromserver[0].Replace("error;", "") + "\r\n " +
                                             "Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                                             "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                                             MessageBoxDefaultButton.Button1);
                                        runUpload = false;
                                    }
                                    else if (datafromserver[0].Contains("error;5"))
                                    {
                                        MessageBox.Show(
                                             datafromserver[0].Replace("error;", "") + "\r\n " +
                                             "Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                                             "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                                             MessageBoxDefaultButton.Button1);
                                        runUpload = false;
                                    }
                                    else if (datafromserver[0].Contains("error;6"))
                                    {
                                        MessageBox.Show(
                                             datafromserver[0].Replace("error;", "") + "\r\n " +
                                             "Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                                             "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                                             MessageBoxDefaultButton.Button1);
                                        runUpload = false;
                                    }
                                    else if (datafromserver[0].Contains("error;"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        // This break leaves only the processor loop; the firmware
                                        // loop carries on with its next row.
                                        break;
                                    }
                                    else if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                                    {
                                        //OK, nahrej FW
                                    }
                                    else { runUpload = false; }

                                    if (runUpload)
                                    {
                                        Type thisType = this.GetType();
                                        // GetMethod with only a name finds public methods. The
                                        // table entry must therefore name a public method taking
                                        // one string and returning int, like UploadNEC or
                                        // UploadRenesasE1; the int cast below depends on that
                                        // return type.
                                        MethodInfo theMethod = thisType.GetMethod(programFunction);
                                        Writelog("Programovací funkce spuštěna: " + programFunction);
                                        if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                        {
                                            Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                            // Example: uploading firmware ids 17 then 23 builds
                                            // "17,23,", which Evidence sends as "17,23".
                                            uploadedFW += FormStart.FW[i, 3] + ",";
                                            node.BackColor = Color.LightGreen;
                                            node.Checked = false;
                                            uploaded = true;
                                        }
                                        else
                                        {
                                            // A failed programming run paints the node red; the
                                            // not-uploaded check below then reports it through
                                            // ShowError.
                                            TbProtokol.AppendText(DateTime.Now.ToString() + " FW: " + FormStart.FW[i, 2].ToString() + " ERROR!\r\n");
                                            node.BackColor = Color.Red;
                                            node.Checked = false;
                                        }
                                    }
                                }
                            }
                            Writelog("Upload chip end.");

                            if (!uploaded)
                            {
                                ShowError("FW pro " + oznaceninaDPS + " nebylo možné nahrát!");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the protocol and log with the error flag and closes SP1, so the next board's
        /// calibration reopens it. It then clears all bits of register 10 through the full mask and
        /// shows OK or ERROR on the large button; an error also mails the log. ReadEnd is enabled
        /// outside the try, so removal polling starts even if one of these steps throws.
        /// </summary>
        private void EndTest()
        {
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

                SP1.Close();

                Writelog("Odpojení 6V AC na výstup napájecího trafa.");
                ModbusMaskWriteFunction(2, 10, 65535, 0);
                Thread.Sleep(1000);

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

                Writelog("Odeberte desku...");
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            ReadEnd.Enabled = true;
        }

        /// <summary>
        /// Only the first call in a cycle has any effect. It blinks register 14 three times in 200
        /// ms steps, offers an error label, appends the message to the protocol, unchecks every
        /// node and sets error. Once error is set, all later calls return at once.
        /// </summary>
        private void ShowError(String chyba)
        {
            if (!error)
            {
                ModbusMaskWriteFunction(2, 14, 65535, 4095);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 14, 65535, 0);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 14, 65535, 4095);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 14, 65535, 0);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 14, 65535, 4095);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 14, 65535, 0);

                FormWhatDoNext wtd = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                wtd.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters lets both Substring calls succeed for short
                        // messages. Example: a 20-character message becomes 130 characters, and
                        // the label shows characters 0–59 and 60–129. A longer message is cut at
                        // 130 on the label, while the protocol line receives the whole text.
                        chyba = chyba.PadRight(130, ' ');

                        String topleft = "ERROR: ";
                        String topright = chyba.Substring(0, 60);
                        String center = chyba.Substring(60, 70);
                        String dps = FormStart.uzivatelJmeno;
                        String left = DateTime.Now.ToString();
                        String right = DPSmainserialnumber;
                        String line1 = DPSmainserialnumber;
                        String line2 = "ERROR";
                        String line3 = "1";
                        String printer = FormStart.printerNAME;
                        PrintLabelviamng label = new PrintLabelviamng();
                        label.Print(topleft, topright, center, dps, left, right, line1, line2, line3, printer);

                        break;
                    // Choice 3 is the third button; no label is printed.
                    case 3:
                        break;
                }

                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;

            }

        }

        private bool FindFWs(String moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int i = 0;
                // One row per reply line after the first; blank lines are skipped but still
                // counted in this size.
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (String data in datafromserver)
                {
                    if (data != "")
                    {
                        rozdelenaradka = data.Split(';');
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
                // A reply of one line or less counts as no firmware: the cycle fails through
                // ShowError and nothing is programmed.
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }

        /// <summary>
        /// Clears registers 24 and 25 of module 2 by writing 0 through the full mask.
        /// </summary>
        private void ReadSettings()
        {
            ModbusMaskWriteFunction(2, 24, 65535, 0);
            ModbusMaskWriteFunction(2, 25, 65535, 0);
        }
        /// <summary>
        /// Prepares one board and arms ReadStart. Each pass resets the result button, firmware list
        /// and protocol, checks and greys every node, and sets the AI nodes from product parameter
        /// 78. It then scans the serial number, powers the board through the supply and opens
        /// Modbus. An empty, null or "000000" serial number repeats the pass, up to three passes in
        /// all (opakovani 0, 1, 2). Exceptions are only logged and leave the timer off.
        /// </summary>
        private void Start()
        {
            int opakovani = 0;

            try
            {
                Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, Name);
                while (true)
                {
                    BtInfo.Visible = false;
                    uploadedFW = "";
                    FormStart.work = "";

                    SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                    foreach (TreeNode node in treeView1.Nodes)
                    {
                        node.Checked = true;
                        node.BackColor = Color.LightGray;
                    }
                    treeView1.SelectedNode = null;
                    treeView1.Refresh();

                    var pokus = new KillProcess("qbp");

                    //Zjisti parametr DPS... --- je to deska AI1 a AI2? - !!!

                    datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=78", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    Writelog("Počet AI - parametr 78: " + datafromserver[0]);
                    // The "1" check runs second, so a reply containing both digits, such as "12",
                    // leaves only AI1 checked; a reply with neither digit keeps both nodes checked
                    // from the loop above.
                    if (datafromserver[0].Contains("2")) { treeView1.Nodes[2].Checked = true; treeView1.Nodes[3].Checked = true; }
                    if (datafromserver[0].Contains("1")) { treeView1.Nodes[2].Checked = true; treeView1.Nodes[3].Checked = false; }

                    FormStart.qrcode = null;
                    FormQRCode barcode = new FormQRCode("Načti DPS");
                    barcode.ShowDialog();
                    DPSmainserialnumber = FormStart.qrcode;

                    // PadLeft only affects the protocol line; a null scan is shown as 000000 while
                    // the field itself stays null.
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");

                    // StartTestRigol connects again on port 5555 and checks the instrument's
                    // identity, so this connection on the configured port is followed by a second
                    // one.
                    RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")));
                    StartTestRigol();

                    RIGOLDP832A.writeLine(":OUTP CH1,ON");
                    RIGOLDP832A.writeLine(":OUTP CH2,ON");

                    Thread.Sleep(2000);

                    MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
                    // Clears all bits of register 10 through the full mask, which writes even if
                    // the read before it failed.
                    ModbusMaskWriteFunction(2, 10, 65535, 0);
                    if (DPSmainserialnumber != "" && DPSmainserialnumber != null && DPSmainserialnumber != "000000")
                    {
                        ReadStart.Enabled = true;
                        // Breaking out with the timer on hands control to ReadStart_Tick; the
                        // other exits leave both timers off.
                        break;
                    }
                    else
                    {
                        if (opakovani >= 2)
                        {
                            break;
                        }
                        opakovani++;
                    }
                }
            }
            catch (Exception e)
            {
                Writelog(e.ToString());
            }
        }

        /// <summary>
        /// Queries *IDN? and configures the supply only when the reply contains the DP832A
        /// identity. CH1 is set to 24 V and CH2 to 8 V, each with a current setting of 1 A, with
        /// commands sent 100 ms apart. Otherwise it logs, shows a message and leaves the channels
        /// unchanged.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(@"*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");
                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":INST CH2");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 8");
                Thread.Sleep(100);
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }

        /// <summary>
        /// Opens the clicked picture's ImageLocation with the shell's default program; senders that
        /// are not a PictureBox are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox img = sender as PictureBox;
            if (img != null)
            {
                System.Diagnostics.Process.Start(img.ImageLocation);
            }
        }

        /// <summary>
        /// DoEvents and the refreshes let the log repaint while long test steps block the UI
        /// thread.
        /// </summary>
        private void Writelog(String message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message  + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters so the status column lines up in the
        /// protocol. Example: "PWR: Test" is 9 characters, gets 61 spaces and ends with "|OK|".
        /// Text of 70 characters or more gets no padding.
        /// </summary>
        private void Writeprotocol(String fce, String message, String Status)
        {
            TbLog.Refresh();
            String left = fce + ": " + message;
            int count = 70 - left.Length;
            String padding = left;
            for (var i = 0; i < count; i++)
            {
                padding += " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + padding + "|" + Status + "|\r\n");   //Uložíme do protokolu
            Application.DoEvents();
        }

        /// <summary>
        /// Runs only when FindFWs found firmware. It sets bits 1 and 2 of register 10 (mask 6,
        /// value 6) and waits a second before programming designator U2. Afterwards the full mask
        /// writes 1, which leaves only bit 0 set.
        /// </summary>
        private void nahraniFinalRenesasE1(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {
                ModbusMaskWriteFunction(2, 10, 6, 6);
                Thread.Sleep(1000);
                TbLog.AppendText(DateTime.Now.ToString() + ": Renesas E1 připojen...\r\n");
                UploadChip("U2", node);
                ModbusMaskWriteFunction(2, 10, 65535, 1);
                TbLog.AppendText(DateTime.Now.ToString() + ": Renesas E1 odpojen...\r\n");
                treeView1.Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Called by UploadChip through reflection. Each pass builds a new NEC object, finds the
        /// firmware for the designator and uploads it. Exit code 1 returns 1 and code 2 fails at
        /// once. Codes 0, 3 and any other code retry until retry reaches stop + 1, so at most three
        /// attempts are made before ShowError and return 0.
        /// </summary>
        public int UploadNEC(String oznaceniprocesoru)
        {
            int stop = 2;
            int retry = 0;
            while (true)
            {
                retry++;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading..." + retry.ToString() + "#\r\n");
                NEC rh850e2 = new NEC();
                rh850e2.FoundFW(oznaceniprocesoru);
                rh850e2.Upload(rh850e2.procesortype, rh850e2.lastfirmware);
                uploadedFWfile = rh850e2.lastfirmware;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading exit code:" + rh850e2.exitcode.ToString() + "\r\n");
                switch (rh850e2.exitcode)
                {
                    case 0:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error!\t\t\t|BAD|\r\n");
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Není připojen procesor!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": Možné příčiny: Neočištěné piny programovacího konektoru\r\n");
                        if (retry >= stop + 1)
                        {
                            ShowError("NEC uploading |BAD - Není připojen procesor!|");
                            return 0;
                        }
                        break;
                    case 1:
                        treeView1.Nodes[0].BackColor = Color.LightGreen;
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading ended! - Modul naprogramován!\t\t\t|OK|\r\n");
                        return 1;
                    case 2:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Nebyl nalezen programovací software!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Nebyl nalezen programovací software! \t\t\t|BAD|\r\n");
                        ShowError("NEC uploading |BAD - Nebyl nalezen programovací software!|");
                        return 0;
                    case 3:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba programátoru!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba programátoru! \t\t\t|BAD|\r\n");
                        if (retry >= stop + 1) { ShowError("NEC uploading error! - Chyba programátoru!"); return 0; }
                        break;
                    default:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba scriptu!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba scriptu! \t\t\t|BAD|\r\n");
                        if (retry >= stop + 1) { ShowError("NEC uploading error! - Chyba scriptu!"); return 0; }
                        break;
                }
            }
        }

        /// <summary>
        /// Called by UploadChip through reflection. Copies the found firmware into the temp folder,
        /// overwriting any older copy, and uses the first *.rpj found anywhere under the firmware's
        /// folder as the project file. If none is found it returns 0 without calling ShowError,
        /// leaving UploadChip to report the failure.
        /// </summary>
        public int UploadRenesasE1(String oznaceniprocesoru)
        {
            int returnvalue = 0;
            Writelog("Renesas E1 uploading...");
            RenesasE1 rh850e2 = new RenesasE1();
            rh850e2.FoundFW(oznaceniprocesoru);
            File.Copy(rh850e2.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(rh850e2.lastfirmware), true);

            String source = Path.GetDirectoryName(rh850e2.lastfirmware);
            string[] filespath = Directory.GetFiles(source, "*.rpj", SearchOption.AllDirectories);
            if (filespath.Length == 0)
            {
                Writelog("RPJ soubor nebyl nalezen: " + source);
                return 0;
            }

            String rpjpath = filespath[0];
            Writelog("RPJ file: " + rpjpath);

            if (rh850e2.UploadCMD(rh850e2.lastfirmware, rpjpath, rh850e2.procesortype))
            {
                returnvalue = 1;
            }
            else
            {
                returnvalue = 0;
            }
            uploadedFWfile = rh850e2.lastfirmware;

            Writelog(rh850e2.GetLog());
            TbLog.AppendText(DateTime.Now.ToString() + ": Renesas E1 uploading exit code:" + rh850e2.exitcode.ToString() + "\r\n");

            return returnvalue;
        }

        /// <summary>
        /// Sets bit 0 of register 10 with mask 1, waits four seconds, then reads register 11; a
        /// value below 10 passes. It returns true on every path, so callers learn of a failure only
        /// through the error flag.
        /// </summary>
        private bool TestPower(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            Writelog("Připojení 6V AC na výstup napájecího trafa.");
            ModbusMaskWriteFunction(2, 10, 1, 1);
            Thread.Sleep(4000);

            ModbusReadFunction(2, 11);
            if (values[0] < 10)
            {
                Writelog("Power test OK");
                Writeprotocol("PWR", "Test", "OK");
            }
            else
            {
                Writelog("Power test ERROR");
                Writeprotocol("PWR", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Power test ERROR\r\n " +
                "Chyba napájecího trafa.");
            }

            Thread.Sleep(1000);
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Serial link to the board. The first calibratetemp call opens it on COM2 at 9600 baud;
        /// TestShortcut and TestConnection use it afterwards, and EndTest closes it.
        /// </summary>
        private SerialPort SP1 = new SerialPort();

        /// <summary>
        /// Sets bit 1 of register 10, waits a second, then calibrates input 0 against an expected
        /// raw value of 650. The pass window is 647–653, exclusive, and the largest allowed
        /// correction is 50.
        /// </summary>
        private bool TestSensorAI1(TreeNode node)
        {
            try
            {
                ModbusMaskWriteFunction(2, 10, 2, 2);
                Thread.Sleep(1000);
                TbLog.AppendText(DateTime.Now.ToString() + ": Připojena komunikace DPS...\r\n");

                if (calibratetemp(0, 650, 647, 653, 50))
                {
                    Writeprotocol("SENS 1", "Teplota OK.", "OK");
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writeprotocol("SENS 1", "Teplota BAD.", "ERROR");
                    node.BackColor = Color.Red;
                    ShowError("SENS 1 Teplota BAD.");
                }
                node.Checked = false;

                Thread.Sleep(1000);
                node.Checked = false;
                return true;
            }
            catch
            {
                Writelog("Teplota 1: chyba při testováníERROR");
                ShowError("Chyba při testování");
                return false;
            }
        }

        /// <summary>
        /// Same as TestSensorAI1, but for input 1, expecting 780 with a window of 777–783.
        /// </summary>
        private bool TestSensorAI2(TreeNode node)
        {
            try
            {
                ModbusMaskWriteFunction(2, 10, 2, 2);
                Thread.Sleep(1000);
                TbLog.AppendText(DateTime.Now.ToString() + ": Připojena komunikace DPS...\r\n");

                if (calibratetemp(1, 780, 777, 783, 50))
                {
                    Writeprotocol("SENS 2", "Teplota OK.", "OK");
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writeprotocol("SENS 2", "Teplota BAD.", "ERROR");
                    node.BackColor = Color.Red;
                    ShowError("SENS 2 Teplota BAD.");
                }
                node.Checked = false;

                Thread.Sleep(1000);
                return true;
            }
            catch
            {
                Writelog("Teplota 2: chyba při testováníERROR");
                ShowError("Chyba při testování");
                return false;
            }
        }
        /// <summary>
        /// Resets the channel's offset with "o=0000" (tempin 0) or "p=0000" (tempin 1), then makes
        /// up to four rounds. Each round drains the input buffer, sends "t=&lt;tempin&gt;", waits
        /// 100 ms and parses a reply shaped like the example below. The first four hex digits after
        /// '=' in the second field are the raw value in tenths. A value strictly inside the window
        /// returns true. Otherwise the difference from tempexp is written back as a hex offset if
        /// its magnitude is below maxerror; if not, the offset is reset and false is returned.
        /// </summary>
        bool calibratetemp(int tempin, double tempexp, double tresholdlow, double tresholdhigh, int maxerror)
        {
            try
            {  
                if (SP1.IsOpen == false)
                {
                    SP1.PortName = "COM2";
                    SP1.BaudRate = 9600;
                    SP1.Open();
                }
                int opakovani = 0;
                if(tempin == 1)SP1.Write("p=0000\n"); else SP1.Write("o=0000\n");
                for (opakovani = 0; opakovani < 4; opakovani++)
                {
                    Thread.Sleep(100);
                    String zbytek = SP1.ReadExisting();
                    SP1.Write("t="+ tempin +"\r\n");
                    Thread.Sleep(100);
                    String message = SP1.ReadExisting();
                    //reteplota=20.8;offsett=0020
                    String[] data = message.Split(';');
                    String[] Temp = data[0].Split('=');
                    String reteplota = Temp[1];
                    String[] offset = data[1].Split('=');
                    // Example: "0289" parses to 649, is logged as 64.9, and passes the 647–653
                    // window for input 0.
                    UInt16 offsetint = Convert.ToUInt16(offset[1].Substring(0, 4).ToUpper(), 16);
                    double offsetintdouble = Convert.ToDouble(offsetint);
                    double offsetintdoublecel =  offsetintdouble / 10;
                    if (offsetintdouble < tresholdhigh && offsetintdouble > tresholdlow)
                    {
                        Writelog("Teplota: " + offsetintdoublecel.ToString() + " OK");
                        return true;
                    }
                    else
                    {
                        Writelog("Teplota: " + offsetintdoublecel.ToString() + " BAD");
                        // Example: expecting 650 with a reading of 640 gives 10, sent as "000A". A
                        // reading of 660 gives -10, which the 16-bit conversion turns into the
                        // two's complement "FFF6".
                        short vypocet = (short)(Convert.ToUInt16(tempexp) - offsetint);
                        String hex2 =  Convert.ToString(Convert.ToInt16(vypocet.ToString(), 10), 16).ToUpper().PadLeft(4, '0');
                            Writelog("offset teplota: " + hex2);
                        // Math.Abs uses the signed value, so corrections in both directions count
                        // against maxerror; a correction of 50 or more resets the offset and
                        // fails.
                        if (Math.Abs(vypocet) < maxerror)
                        {   
                            if (tempin == 1)
                            {
                                Writelog("serial zprava: p=" + hex2);
                                SP1.Write("p=" + hex2+"\n"); }
                            else
                            {
                                Writelog("serial zprava: o=" + hex2);
                                SP1.Write("o=" + hex2+"\n");
                            }
                        }
                        else
                        {
                            Writelog("Offset je mimo toleranci.");
                            if (tempin == 1) SP1.Write("p=0000\n"); else SP1.Write("o=0000\n");
                            return false;
                        }
                        // Discards any reply to the offset command; the next round also drains the
                        // buffer before asking again.
                        message = SP1.ReadExisting();
                        Thread.Sleep(100);
                    }
                }
                // Four rounds without a reading inside the window give false, as does any parsing
                // or port exception caught below.
                return false;
            }
            catch (Exception ex)
            {
                Writelog("Failed calibrate \r\n" + ex);
                return false;
            }
        }

        /// <summary>
        /// Sends "s=1" and reads the reply after 500 ms. Code 00 passes; ff, fe and fd fail through
        /// ShowError. Any other code leaves the node colour and error flag unchanged. The method
        /// returns false only when the reply is missing or malformed.
        /// </summary>
        private bool TestShortcut(TreeNode node)
        {
            SP1.Write("s=1\r\n");
            Thread.Sleep(500);
            String message = SP1.ReadExisting();
            String[] data = message.Split(';');
            String[] Temp = data[0].Split('=');
            // These length checks keep the Split indexing and the Substring(0, 4) below from
            // throwing on a short or empty reply.
            if (Temp.Length < 2 || data.Length < 2 || data[1].Split('=').Length < 2 || data[1].Split('=')[1].Length < 4)
            {
                Writelog("Stav zkratů: žádná odpověď " + message);
                Writeprotocol("SHORT", "Stav zkratů:" + message, "ERROR");
                ShowError("Zkrat - žádná odpověď - ERROR" + message);
                node.BackColor = Color.Red;
                node.Checked = false;
                return false;
            }
            String shortcut = Temp[1];
            Writelog("Stav zkratů message:"+message);

            if (shortcut == "00")//OK
            {
                Writelog("Stav zkratů: OK");
                Writeprotocol("SHORT", "Stav zkratů:", "OK");
                node.BackColor = Color.LightGreen;
            }
            if (shortcut == "ff")//UnknownERROR
            {
                Writelog("Stav zkratů: UNKNOWN" + message);
                Writeprotocol("SHORT", "Stav zkratů:" + message, "ERROR");
                ShowError("Zkrat - neznámá chyba - ERROR"+message);
                node.BackColor = Color.Red;
            }
            if (shortcut == "fe")//Shortcut
            {
                Writelog("Stav zkratů: SHORTCUT" + message);
                Writeprotocol("SHORT", "Stav zkratů:" + message, "ERROR");
                ShowError("Zkrat - ERROR"+message);
                node.BackColor = Color.Red;
            }
            if (shortcut == "fd")//Noconnect
            {
                Writelog("Stav zkratů: NO_CONNECTION" + message);
                Writeprotocol("SHORT", "Stav zkratů:" + message, "ERROR");
                ShowError("Zkrat - ERROR" + message);
                node.BackColor = Color.Red;
            }
            String[] offset = data[1].Split('=');
            UInt16 offsetint = Convert.ToUInt16(offset[1].Substring(0, 4).ToUpper(), 16);
            double offsetintdouble = Convert.ToDouble(offsetint);
            double offsetintdoublecel = offsetintdouble / 10;

            node.Checked = false;

            Thread.Sleep(1000);
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Works like TestShortcut but sends "c=1". opakovat is reset to 2 per call and shared by
        /// codes ff, fe and fd, so the operator is asked to reopen the fixture at most twice before
        /// a failing code is reported. Example: replies ff, ff, fe give two prompts and then a
        /// shortcut error. Code 00 passes, other codes fall through unreported, and false is
        /// returned only for a missing reply.
        /// </summary>
        private bool TestConnection(TreeNode node)
        {
            String message;
            String[] data;
            String[] offset;
            opakovat = 2;
            while (true)
            {
                SP1.Write("c=1\r\n");
                Thread.Sleep(500);
                message = SP1.ReadExisting();
                data = message.Split(';');
                String[] Temp = data[0].Split('=');
                if (Temp.Length < 2 || data.Length < 2 || data[1].Split('=').Length < 2 || data[1].Split('=')[1].Length < 4)
                {
                    Writelog("Stav propojení: žádná odpověď " + message);
                    Writeprotocol("CONNECT", "Stav propojení:" + message, "ERROR");
                    ShowError("Propojení - žádná odpověď - ERROR " + message);
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return false;
                }
                String connection = Temp[1];
                offset = data[1].Split('=');
                Writelog("Stav propojení message:" + message);
                if (connection == "00")//OK
                {
                    Writelog("Stav propojení: OK");
                    Writeprotocol("CONNECT", "Stav propojení:", "OK");
                    node.BackColor = Color.LightGreen;
                }
                if (connection == "ff")//UnknownERROR
                {
                    if (opakovat > 0)
                    {
                        opakovat--;
                        MessageBox.Show("Otevřete a zavřete fixturu!");
                        continue;
                    }
                    Writelog("Stav propojení: UNKNOWN");
                    Writeprotocol("CONNECT", "Stav propojení:", "ERROR");
                    ShowError("Propojení - neznámá chyba - ERROR "+ message);
                    node.BackColor = Color.Red;
                }
                if (connection == "fe")//Shortcut
                {
                    if (opakovat > 0)
                    {
                        opakovat--;
                        MessageBox.Show("Otevřete a zavřete fixturu!");
                        continue;
                    }
                    Writelog("Stav propojení: SHORTCUT");
                    Writeprotocol("CONNECT", "Stav propojení:", "ERROR");
                    ShowError("Propojení - zkrat - ERROR "+message);
                    node.BackColor = Color.Red;
                }
                if (connection == "fd")//Noconnect
                {
                    if (opakovat > 0)
                    {
                        opakovat--;
                        MessageBox.Show("Otevřete a zavřete fixturu!");
                        continue;
                    }
                    Writelog("Stav propojení: NO_CONNECTION");
                    Writeprotocol("CONNECT", "Stav propojení:", "ERROR");
                    ShowError("Propojení - nepropojeno - ERROR " + message);
                    node.BackColor = Color.Red;
                }
                // Every code that is not retried leaves the loop here, with offset taken from the
                // last reply.
                break;
            }

            UInt16 offsetint = Convert.ToUInt16(offset[1].Substring(0, 4).ToUpper(), 16);
            double offsetintdouble = Convert.ToDouble(offsetint);
            double offsetintdoublecel = offsetintdouble / 10;

            node.Checked = false;

            Thread.Sleep(1000);
            node.Checked = false;
            return true;
        }


        /// <summary>
        /// Runs only when the cycle had no error. It sends the board's record to the server:
        /// uploaded firmware ids, order item, addressing id, fixture and operator. A first reply
        /// line equal to OK; plus the serial number blinks register 14 twice at 100 ms and may
        /// print a pass label. Any other reply is shown in a message box and added to the protocol.
        /// </summary>
        private void Evidence(String idvyrobku)
        {
            if (!error)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + uploadedFW.TrimEnd(','), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    ModbusMaskWriteFunction(2, 14, 65535, 4095);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 14, 65535, 0);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 14, 65535, 4095);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 14, 65535, 0);

                    TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");

                    if (printlabel)
                    {
                        // Here the first button declines and the third prints, the reverse of the
                        // ShowError dialog. The first button, or any choice other than printing,
                        // turns printlabel off for the rest of this form's life.
                        FormWhatDoNext wtd = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        wtd.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                String topleft = "Otestovano na: " + FormStart.kazetaNAME;
                                String topright = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                                // The ?? operator keeps Replace from running on null when no
                                // firmware has been uploaded in this form instance.
                                String center = DPSname + " " + (uploadedFWfile ?? "").Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace(@"VYROBA\", "");
                                String dps = FormStart.uzivatelJmeno;
                                String left = DateTime.Now.ToString();
                                String right = DPSmainserialnumber;
                                String line1 = "DPSSN: " + DPSmainserialnumber;
                                String line2 = "TESTED";
                                String line3 = "1";
                                String printer = FormStart.printerNAME;
                                PrintLabelviamng label = new PrintLabelviamng();
                                label.Print(topleft, topright, center, dps, left, right, line1, line2, line3, printer);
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

        /// <summary>
        /// Reads one register into values[0] through SendFc3, passing register - 1, so register 19
        /// goes out as address 18. It tries up to three times (opakovani 0, 1, 2) and returns on
        /// the first success. After the third failure it logs the error and calls ShowError, which
        /// fails the cycle.
        /// </summary>
        private void ModbusReadFunction(byte address, ushort register)
        {
            int opakovani = 0;
            int maxopakovani = 2;
            while (true)
            {
                MODBUS.SendFc3(address, (UInt16)(register - 1), 1, ref values);
                if (!MODBUS.readerror)
                {
                    return;
                }
                if (opakovani >= maxopakovani)
                {
                    break;
                }
                opakovani++;
            }
            TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + " \r\n");
            ShowError("MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString());
        }

        /// <summary>
        /// Read-modify-write of one register: the bits in mask are cleared and setvalue is ORed in.
        /// Example: a register holding 0x0009 with mask 6 and value 6 becomes 0x000F. With the full
        /// mask 65535 the old content does not matter, so the write goes ahead even after a failed
        /// read. With a partial mask, a failed read returns without writing, since the kept bits
        /// would come from that failed read. Failures are only logged and never passed to
        /// ShowError.
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (UInt16)(register - 1), 1, ref values);
            values[0] &= (UInt16)~mask;
            values[0] |= setvalue;
            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
                if (mask != 65535) return;
            }
            MODBUS.SendFc16(address, (UInt16)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
            }
        }
    }
}
