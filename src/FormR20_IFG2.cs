/*
 * Runs a production-line station for one board type: it connects the lab supply, then loops once
 * per board until the operator chooses to stop. For each board it reads the QR code, asks the
 * server whether the board may be flashed, and flashes the test firmware through a programmer
 * project. It then pings the board, writes its MAC addresses with an external tool, powers the
 * board off, uploads the protocol, log and console texts, and registers the firmware against the
 * board. The steps share one `error` flag and the check boxes of `treeView1`. `ShowError` sets the
 * flag once and unchecks every node, and later steps test those check boxes, so one failure skips
 * the remaining hardware tasks. The whole loop runs on the UI thread inside the Load handler,
 * which is why the helpers call `Application.DoEvents` to keep the window repainting.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;

namespace AutoTester3
{
    /// <summary>
    /// FormR20_IFG2 - autotester pro jednotku R20_IFG2
    /// </summary>
    public partial class FormR20_IFG2 : Form
    {
        /// <summary>
        /// Holds the first .bin file found by `FindFWs`; it is only written to the log.
        /// </summary>
        private string slozkaFinalRT;

        /// <summary>
        /// Cleared at the start of every board cycle in `Start`.
        /// </summary>
        public static string mac = "";
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        SendDataToServer SERVER = new SendDataToServer();
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        public static System.IO.Ports.SerialPort MasterPort = new System.IO.Ports.SerialPort();
        SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), ProtocolParser.ChecksumType.XorBytes);
        public static int results = 1;
        ushort[] values = new ushort[1];
        bool error;
        string DPSplcserialnumber;
        string DPSname;
        string DPSID;
        string FWID;
        /// <summary>
        /// Shared scratch buffer: each server call overwrites it with that response split into
        /// lines, so read it right after the call that filled it.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;
        /// <summary>
        /// Sent as the addressing id when the firmware is registered in `Evidence`; nothing in this
        /// class changes it from "0".
        /// </summary>
        private string ADDRESSid = "0";
        /// <summary>
        /// Survives across boards. Once the operator declines the label after a successful board,
        /// it stays false and `Evidence` no longer offers the label for later boards on this form.
        /// </summary>
        bool printlabel = true;
        string mac1 = "";
        string mac2 = "";
        /// <summary>
        /// First line of the server reply for product parameter 77. `Test` uses it to choose the
        /// ping address, and `SetMAC` uses it to decide between one and two MAC addresses.
        /// </summary>
        string pocetmac;
        string ip2 = new FindSettings().FindValueOf("BoardIP");
        string ip1 = new FindSettings().FindValueOf("BoardIP2");



        public FormR20_IFG2()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Po načtení modulu
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            // `Start` blocks here in a loop of modal dialogs, so the form's Load event only
            // returns when the operator ends the session.
            Start();
        }
        /// <summary>
        /// Zavolaní formu BarCodeEnd
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            // Marshals back onto the UI thread through `Invoke` before touching the text boxes,
            // because `BarCodeReadEnd` updates controls.
            this.Invoke((BarCodeEnd)BarCodeReadEnd);
        }
        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
        }
        /// <summary>
        /// Vypsaný udaj o sériovém čísle
        /// </summary>
        private void BarCodeReadEnd()
        {
            // Null and empty codes are ignored without a message; only a non-empty code of the
            // wrong length triggers a rescan.
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                // A valid code has exactly 6 characters. Any other length shows a message and
                // reopens the scan form, which routes back here on close.
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    string cacheconsole = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tIMXRT  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(cacheconsole);


                    // Puts the current protocol text, a separator line and the existing file
                    // contents together, so the newest run ends up at the top of the per-board
                    // file.
                    try
                    {
                        string pathToWrite = FormStart.SAVEDATA[21] + @"\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder stringBuilder = new StringBuilder();
                        // Opening a file that does not exist throws, and the catch below then
                        // creates the file with only the current protocol.
                        using (StreamReader reader = new StreamReader(pathToWrite))
                        {
                            stringBuilder.AppendLine(TbProtokol.Text);
                            stringBuilder.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            stringBuilder.Append(reader.ReadToEnd());
                            reader.Close();
                        }
                        using (StreamWriter writetext = new StreamWriter(pathToWrite))
                        {
                            writetext.Write(stringBuilder.ToString());
                        }
                    }
                    catch
                    {
                        // Fallback when the read or the rewrite fails: it overwrites the file with
                        // just the current protocol text.
                        string path = FormStart.SAVEDATA[21] + @"\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter writetext = new StreamWriter(path);
                        writetext.WriteLine(TbProtokol.Text);
                        writetext.Close();
                    }

                }
                else
                {
                    string message = "Rescan barcode! ";
                    string title = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(message, title, buttons);
                    AutoTester3.FormBarCode BarCode = new AutoTester3.FormBarCode(6);
                    BarCode.FormClosed += frmBarCode_FormClosed;
                    BarCode.Show();
                }
            }
        }

        /// <summary>
        /// Řídící funkce
        /// </summary>
        private void Start()
        {
            // Each pass handles one board. `continue` starts the next board; every other choice
            // leaves through the final `return`.
            while (true)
            {
                BtInfo.Visible = false;
                tBkonzole.Text = "";
                mac = "";
                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);

                // Reconnects and reconfigures the supply on every pass, leaving both outputs off
                // before the board is inserted. Without the supply the form closes.
                if (!StartTestRigol()) { this.Close(); return; }
                // Cleared before the QR dialog, so the value read after the dialog is not the
                // previous board's code.
                FormStart.qrcode = null;
                FormQRCode forqr = new FormQRCode("Vlož DPS a načti QR");
                forqr.ShowDialog();
                DPSplcserialnumber = FormStart.qrcode;
                // The flag is reset before the QR check, so each board starts with no error
                // recorded and a rejected code is recorded against this board.
                error = false;
                // Rejects an empty or missing code, the all-zero code, and anything shorter than 5
                // characters; for example, "1234" fails on length.
                if (DPSplcserialnumber == "" || DPSplcserialnumber == null || DPSplcserialnumber == "000000" || DPSplcserialnumber.Length < 5)
                {
                    ShowError("Načtena DPS s číslem " + DPSplcserialnumber);
                }
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena DPS s číslem " + DPSplcserialnumber + "\r\n");

                treeView1.SelectedNode = null;
                Test();
                // The returned choice is read from `FormStart.returnvalue`: 1 runs the next board,
                // 2 and 3 close the form with different `FormStart.work` values, and 4 only clears
                // `work` and leaves the form open.
                FormWhatDoNext what = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                what.ShowDialog();
                if (FormStart.returnvalue == 1)
                {
                    continue;
                }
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
                if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
                return;
            }
        }
        /// <summary>
        /// Vytvoření protokolu
        /// </summary>
        private void Test()
        {
            //Inkrementace servisních hodin
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            // Prepares the protocol and log boxes through the server helper before any task writes
            // to them.
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

            // Checks every node again for this board, including the evidence node, because
            // `ShowError` and finished tasks on the previous board left them unchecked. A board
            // whose QR code was rejected keeps them unchecked, so no task runs.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = !error;
                node.BackColor = Color.LightGray;
            }

            treeView1.SelectedNode = null;
            treeView1.Refresh();
            // Node order is fixed by the designer: 0 is the firmware upload, 1 sets the MAC
            // addresses, and 2 is evidence. Each `Checked` test skips its task if an earlier
            // `ShowError` has unchecked it.
            if (treeView1.Nodes[0].Checked)
            {//task 0 
                if (!NahratTestRT(treeView1.Nodes[0]))
                {
                    ShowError("Deska nebyla naprogramována.");
                }
                Application.DoEvents();
            }
            if (treeView1.Nodes[1].Checked)
            {//task 1 setMAC
                // Gives the board time after the upload, which switched the supply off, before
                // power is applied again.
                Thread.Sleep(2000);

                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Writelog("Zdroj připojení");
                // Asks the server for product parameter 77. Its first line is the number of MAC
                // addresses, which decides the ping address here and the tool arguments in
                // `SetMAC`.
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=77", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                pocetmac = datafromserver[0];
                Writelog("Počet MAC " + datafromserver[0]);
                string ping = ip1;
                // "2" pings `ip1` and "1" pings `ip2`. Any other value keeps the `ip1` default set
                // above.
                if (pocetmac == "2")
                {
                    Writelog("Nastavuji Ping na " + ip1);
                    ping = ip1;
                }
                else if (pocetmac == "1")
                {
                    Writelog("Nastavuji Ping na " + ip2);
                    ping = ip2;
                }
                // A failed ping records the error and skips `SetMAC`. The node is still unchecked
                // below, so the power-off and end steps run either way.
                if (!PingModule(ping))
                {
                    ShowError("Ping on " + ping + " ERROR");
                }
                else
                {
                    // Waits after a successful ping before the MAC tool contacts the board.
                    Thread.Sleep(5000);

                    SetMAC(treeView1.Nodes[1]);

                }
                treeView1.Nodes[1].Checked = false;
                Application.DoEvents();
                //Task1 End
            }


            // Power is switched off whatever happened above, before the texts are uploaded and the
            // board is removed.
            Writelog("Odpojení napájení.");
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");

            Writelog("Konec testu.");
            EndTest();
            Application.DoEvents();
            // Always called, but `Evidence` does nothing once `error` is set, so only clean boards
            // are registered.
            Evidence(FormStart.moduleID, treeView1.Nodes[2]);//task evidence

            Application.DoEvents();
        }
        /// <summary>
        /// Ukončení testu a uložení protokolů
        /// </summary>
        private void EndTest()
        {
            try
            {
                //Task 11 - Ukonceni testu a soubory protokolu a logu
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtokol.Text, error);
                // All three texts go to the server with the same serial and error flag, so the
                // protocol, log and console of one board are stored together.
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "console", tBkonzole.Text, error);
                //Task 11 End
                if (!error)
                {
                    // Shows a large green OK or red ERROR over the picture panel; `Start` hides it
                    // again at the beginning of the next cycle.
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                }
                else
                {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    //Poslání emailu s chybou
                    email.SEND(this.Name, TbLog.Text);
                }

                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
            }
            catch (InvalidCastException)
            {
                // Any other exception from the uploads or the e-mail is shown to the operator and
                // swallowed, so the station continues to the evidence step.
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

        }
        /// <summary>
        /// Vytvoření formu pro vytisknutí štítku chybného stavu
        /// </summary>
        private void ShowError(string chyba)
        {
            // Only the first error of a board is handled: later calls see `error` already set and
            // do nothing, so only the first message reaches the label, protocol and log.
            if (!error)
            {
                // In this dialog button 1 prints the error label; buttons 2 and 3 only close it.
                FormWhatDoNext what = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                what.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            //PRINT UNTESTED LABEL
                            chyba = chyba.PadRight(130, ' ');
                            // ------------------> 2x25 znaků

                            PrintLabelviamng Print = new PrintLabelviamng();
                            //HEAD,Cstring1,Cstring2,uzivatel,dnesniDatum,DPSid,DPSSN,SubassemblySN,type,pocetkusu,printer
                            string vstuphlavicka = "ERROR: ";
                            // The padding to 130 characters above guarantees both 25-character
                            // slices exist. A 20-character message gives slice one as the message
                            // plus 5 spaces, and slice two as 25 spaces.
                            string vstupstring1 = chyba.Substring(0, 25);
                            string vstupstring2 = chyba.Substring(25, 25);
                            string operato = FormStart.uzivatelJmeno;
                            string dnestedatum = DateTime.Now.ToString();
                            string vstupzPC = DPSplcserialnumber;
                            string vstupCB = "DPSSN: " + DPSplcserialnumber;
                            string vstuppodminka = "ERROR";
                            string vstupouid = "1";
                            string jmenotiskarny = FormStart.printerNAME;


                            Print.Print(vstuphlavicka, vstupstring1, vstupstring2, operato, dnestedatum, vstupzPC, vstupCB, vstuppodminka, vstupouid, jmenotiskarny);

                            break;
                        }
                    case 2:
                        {
                            break;
                        }
                    case 3:
                        {
                            break;
                        }

                }
                // Writes the padded message, so the protocol and log lines for an error carry
                // trailing spaces.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Unchecking every node is what makes `Test` skip its remaining checked tasks
                // after a failure.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }
        /// <summary>
        /// Vyhledání FW
        /// </summary>
        /// <param name="moduleid"></param>
        private bool FindFWs(string moduleid)
        {
            // The reply is read as a header line followed by one semicolon-separated line per
            // firmware.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // One line means no firmware rows, so the product has no firmware paired with it.
            if (datafromserver.Length > 1)
            {
                // Blanks the header so the empty-line check below skips it like a trailing blank
                // line.
                datafromserver[0] = "";
                int i = 0;
                // Sized for every line except the header. For "header\nrowA\n" the split gives
                // three entries and a 2-row array, of which only row 0 is filled, because the
                // trailing empty line is skipped.
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(';');
                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        // Field 2 is a folder path with forward slashes. They are turned into
                        // backslashes so the "RT_BOOTLDR" subfolder can be appended below.
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", @"\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];

                        // These three fields are overwritten for every row, so with several
                        // firmware rows the last row's board name, board id and firmware id win.
                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        FWID = rozdelenaradka[0];

                        string FW1 = rozdelenaradka[2].Replace("/", @"\") + "RT_BOOTLDR" + @"\";

                        // The RT_BOOTLDR folder must exist and hold at least one .bin file;
                        // otherwise the error is shown and false returned.
                        string[] files = System.IO.Directory.Exists(FW1) ? System.IO.Directory.GetFiles(FW1, "*.bin") : new string[0];
                        if (files.Length == 0)
                        {
                            ShowError("Nebyl nalezen FW ve složce " + FW1);
                            return false;
                        }
                        slozkaFinalRT = files[0];



                        Writelog("Nalezený FW #" + i + ": " + slozkaFinalRT);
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
        /// Otevření picturebox bez nařízení programu
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            // Ignores events whose sender is not a `PictureBox`, and opens the picture's
            // `ImageLocation` with its default program.
            PictureBox p = sender as PictureBox;
            if (p != null)
                System.Diagnostics.Process.Start(p.ImageLocation);
        }
        /// <summary>
        /// počká na začátek provádění metod na přístroji
        /// </summary>
        /// <param name="client">komunikační protokol SharkTcpClient</param>
        /// <param name="plcAddr">adresa přístroje v síti</param>
        /// <param name="stateToWaitFor">Stav přístroje, na který se čeká</param>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            // Polls the statistics every 500 ms and returns only once `EvalState` equals the
            // wanted state; there is no attempt limit.
            PlcStatistics ps;
            do
            {
                client.GetPlcStatistics(plcAddr, out ps);
                string eval = Convert.ToString(ps.EvalState);
                Thread.Sleep(500);

            } while (ps.EvalState != stateToWaitFor);
        }
        /// <summary>
        /// Same polling as the overload above, but it stops when the state matches either of the
        /// two wanted states.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)                                                      //čekání
        {
            PlcStatistics ps;
            do
            {
                client.GetPlcStatistics(plcAddr, out ps);
                string eval = Convert.ToString(ps.EvalState);
                Thread.Sleep(500);

            } while (ps.EvalState != stateToWaitFor && ps.EvalState != stateToWaitFor2);
        }


        /// <summary>
        /// Matches `BarCodeReadEnd` so it can be passed to `Invoke` from the scan form's close
        /// handler.
        /// </summary>
        delegate void BarCodeEnd();
        //Task 8: Log
        /// <summary>
        /// Zapsání do logu vč data a času
        /// </summary>
        /// <param name="message"></param>
        private void Writelog(string message)
        {
            // Every log line gets the current date and time. `DoEvents` lets the box repaint while
            // the long-running tasks hold the UI thread.
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        private void writeconsole(string message)
        {
            tBkonzole.Refresh();
            tBkonzole.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            tBkonzole.Refresh();
        }


        //Task 9 - Write
        /// <summary>
        /// Zapsání do protokolu "Status"
        /// </summary>
        /// <param name="fce">funkce, do textboxu Protokol </param>
        /// <param name="message"></param>
        /// <param name="Status"></param>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            // The text is padded with spaces to 70 characters so the status column lines up in the
            // monospaced protocol box. Text longer than 70 gets no padding and pushes the status
            // right.
            string tapsledku = fce + ": " + message;
            // Example: "FW: " plus "Je dps volná k programování?" is 32 characters, so 38 spaces
            // are added.
            int mezer = 70 - tapsledku.Length;
            string zprava = tapsledku;

            for (int i = 0; i < mezer; i++)
            {
                zprava += " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + zprava + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        //Task 4b - Evidence FW to the management server
        /// <summary>
        /// Metoda pro zaevidování FW do Management serveru
        /// </summary>
        /// <param name="idvyrobku"></param>
        /// <param name="node"></param>
        private void Evidence(string idvyrobku, TreeNode node)
        {
            if (!error)
            {
                // Registers the flashed firmware against the board, using the board serial, order
                // item, addressing id, fixture setting "Kazeta", employee id and the `FWID` chosen
                // in `FindFWs`.
                datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace="+ ADDRESSid +"&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Success only when the first line is exactly "OK;" followed by this board's
                // serial. Any other reply is shown as a warning, and the node is marked red
                // without setting `error`.
                if (datafromserver[0] == "OK;" + DPSplcserialnumber)
                {
                    Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");

                    if (printlabel)//tisk štítku
                    {
                        // Here button 1 skips printing and button 3 prints, which is the reverse
                        // of the button order in `ShowError`'s dialog.
                        FormWhatDoNext what = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        what.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                {
                                    printlabel = false;
                                    break;
                                }
                            case 3:
                                {
                                    //PRINT TESTED LABEL
                                    string FCE = "Otestovano na: " + FormStart.kazetaNAME;//nastavim označeni kam se vytiskne
                                    string CString1 = "PN: " + FormStart.moduleID + " ADR: ";
                                    string CString2 = "";
                                    string Uzivatel = FormStart.uzivatelJmeno;
                                    string DnesniDatum = DateTime.Now.ToString();
                                    string DPScislo = DPSplcserialnumber;
                                    string CB = "DPSSN: " + DPSplcserialnumber;
                                    string state = "TESTED";
                                    string Pocet = "1";
                                    string JmenoTiskarny = FormStart.printerNAME;
                                    PrintLabelviamng Print = new PrintLabelviamng();
                                    Print.Print(FCE, CString1, CString2, Uzivatel, DnesniDatum, DPScislo, CB, state, Pocet, JmenoTiskarny);
                                    // Printing keeps the prompt active for the next board;
                                    // skipping it or closing the dialog any other way turns the
                                    // prompt off for the rest of this form's life.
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
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("FW", " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                }
            }
        }
        //konec 4b
        //Task 5 - Upload RT
        /// <summary>
        /// Nahrání RT firmware
        /// </summary>
        private bool NahratTestRT(TreeNode node)
        {
            // Powers the board for flashing and logs the supply's reply and its output-state
            // query, so the log shows whether CH1 was really on.
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            string Buffer = RIGOLDP832A.readLine();
            Writelog("Read data from RIGOL: " + Buffer);
            RIGOLDP832A.writeLine(":OUTP? CH1");
            Buffer = RIGOLDP832A.readLine();
            Writelog("Read data from RIGOL: " + Buffer);

            // The firmware lookup must succeed before the server is asked whether the board may be
            // flashed; `DPSID` used in that request comes from `FindFWs`.
            if (FindFWs(FormStart.moduleID))
            {
                //Velmi důležitý test MIDAMU -> pokud deska byla odeslána do reportovací stanice či již je plně otestovaná, 
                //nebude zamčena proti zápisu - může se stát, že se někomu naopak přepíše FW 

                datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The raw first reply line becomes the status column of this protocol row.
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                // Codes 1, 4, 5 and 6 abort with a message box only. They do not call `ShowError`
                // here; `Test` records the error when this method returns false.
                if (datafromserver[0].Contains("error;1"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;2"))
                {
                    // Codes 2 and 3 let the operator ask the server to release the board. Only a
                    // reply containing "OK" lets flashing continue; "No" or a failed release ends
                    // the upload with false.
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] request = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        Writeprotocol("MAN", "Uvolnit desku k programování ? " + request[0], "X");
                        if (!(request[0].Contains("OK") && request[0] != null))
                        {
                            MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + request[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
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
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] request = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        Writeprotocol("MAN", "Uvolnit desku k programování ? " + request[0], "X");
                        if (!request[0].Contains("OK"))
                        {
                            MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + request[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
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
                    // Any other "error;" reply goes through `ShowError`, which records it and
                    // unchecks the remaining tasks.
                    ShowError(datafromserver[0].Replace("error;", ""));
                    return false;
                }
                else if (datafromserver[0] == "OK;" + FormStart.qrcode)
                {

                }
                //Upload RT Code

                string error = "1";
                // Any reply that matched no error branch falls through to here, including the
                // expected "OK;" plus the QR code. The start address is passed unchanged to the
                // programmer helper.
                bool upload = UploadJLINK("U1", "0x60000000");

                Writelog("Odpojení napájení.");
                // Power is cut whether or not the upload worked; `Test` switches CH1 on again
                // before the MAC step.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");

                // Holds the board unpowered for a second before the result is handled.
                Thread.Sleep(1000);
                if (upload)
                {
                    Writelog("Proběhlo nahrání testovacího RT");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    return true;
                }
                else
                {

                    Writelog("error: Nepodařilo se nahrát RT.\n\r error code:" + error + " -> Opakovat");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Nepodařilo se nahrát RT.\n\r Nebo DPS není napájena.");

                    return false;
                }
            }
            else
            {
                ShowError("Nepodařilo se nahrát RT");
                return false;
            }
        }

        public bool UploadJLINK(string oznaceniprocesoru, string startaddress)
        {
            // `FoundFW` is expected to leave the chosen firmware file in `lastfirmware`, and the
            // programmer project is searched for in that file's folder.
            JLINK JLINK = new JLINK();
            JLINK.FoundFW(oznaceniprocesoru, @"\RT_BOOTLDR" + @"\");

            string patch = Path.GetDirectoryName(JLINK.lastfirmware);
            // The first .jflash file in the firmware folder is used as the project; with none, the
            // method logs the folder and returns false.
            string[] project = Directory.GetFiles(patch, "*.jflash");
            string jlinkprojectname = "";
            if (project.Length != 0)
            {
                jlinkprojectname = Path.GetFileName(project[0]);
                Writelog("Byl nalezen projekt." + jlinkprojectname);
                // Both the firmware and the project are copied into the fixed temp folder,
                // overwriting older copies, and the programmer is run on those copies.
                File.Copy(JLINK.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(JLINK.lastfirmware), true);
                File.Copy(project[0], @"C:\Pracovni\AT\Tempfiles\" + jlinkprojectname, true);
                JLINK.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(jlinkprojectname), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(JLINK.lastfirmware), startaddress);

                // Only exit code 0 counts as a successful upload.
                if (JLINK.exitcode == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                Writelog("Nebyl nalezen projekt ve složce " + patch);
                return false;
            }



        }



        //Task 6

        private bool PingModule(string ipaddress)
        {
            Ping pingSender = new Ping();

            // Up to 15 attempts; the first success returns true at once, and false means every
            // attempt failed.
            for (int i = 0; i < 15; i++)
            {
                // Each `Send` waits up to the `Ping` class's default timeout before giving up, and
                // the 1 s pause follows every attempt, so a dead board keeps this loop busy for
                // well over 15 s.
                PingReply reply = pingSender.Send(ipaddress);
                Writelog("ping " + i + "x");
                Thread.Sleep(1000);
                if (reply.Status == IPStatus.Success)
                {
                    //Ping je v pořádku, modul je schopen komunikovat, pokračuje se další funkcí
                    Writelog("ping Success");
                    return true;
                }
            }
            return false;
        }
        ///Nastavení MAC adres
        private bool SetMAC(TreeNode node)
        {
            // Counts failed tool runs: the first failure retries once from the server lookup, and
            // the second records the error.
            int _try = 0;
            while (true)
            {
                // The board-info reply is read as a status line followed by a semicolon-separated
                // data line; a reply with fewer than two lines records the error.
                datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver.Length < 2)
                {
                    ShowError("Set MAC ERROR.");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return false;
                }
                rozdelenaradka = datafromserver[1].Split(';');
                // An "error" status shows the second line through `ShowError` and returns false.
                if (datafromserver[0].Contains("error"))
                {
                    ShowError(datafromserver[1]);
                    return false;

                }
                //Pokud deska mac adresu již má, je v proměnné  rozdelenaradka[7].
                else if (rozdelenaradka.Length == 8 && rozdelenaradka[7] != "")
                {
                    // A board that already has addresses keeps them: they are joined by '~' in
                    // field 7, and the first one is taken as `mac1`.
                    string[] s = rozdelenaradka[7].Split('~');//načte cislo macky v managementu
                    mac1 = s[0];//vrátí mac
                    Writelog("DPS: " + DPSplcserialnumber + " Již obsahuje MAC adresu v managementu: " + mac1);

                }
                else
                {
                    //Pokud není v rozdelenaradka[7] uložena, další je již vygenerována a je přidělena.
                    mac1 = SERVER.SEND("midam_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    // When no address is stored, the whole server reply is used as `mac1` without
                    // splitting it into lines.
                    Writelog(" Pro DPS: " + DPSplcserialnumber + " byla vygenerována nová mac adresa v managementu: " + mac1);

                }
                // The address must be plain hexadecimal with no separators; anything else records
                // the error.
                long macint;// převod na dec
                if (!long.TryParse(mac1, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out macint))
                {
                    ShowError("Set MAC ERROR.");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return false;
                }
                                                                                            //WRITE MAC TO PSITE and IPT
                Writelog("DPS: " + DPSplcserialnumber + " Obsahuje MAC adresu 1: " + mac1);
                string finalmac = "";
                // Any count other than "1" writes two addresses, the second being the first plus
                // one.
                if (pocetmac != "1")
                {
                    long inc = macint + 1;
                    // Formats the second address as 12 upper-case hex digits with carry. For
                    // example, 00000000000F becomes 000000000010.
                    mac2 = inc.ToString("X12");
                    Writelog("DPS: " + DPSplcserialnumber + " Obsahuje MAC adresu 2: " + mac2);
                    string PSITE1 = findsetting.FindValueOf("CloudBowTool");
                    string PSITE2 = findsetting.FindValueOf("CloudBowTool settings");

                    // The tool and its settings file come from the station settings. The addresses
                    // are passed in lower case and joined by ';', and the tool runs in its own
                    // script folder.
                    finalmac = CMDwrite(PSITE1 + " -s " + PSITE2 + " -i " + ip2 + " -m " + mac1.ToLower() + ";" + mac2.ToLower(), @"C:/Pracovni/AT/Scriptfiles/CloudBowTool/");//když je více adres
                }
                else
                {
                    string PSITE1 = findsetting.FindValueOf("CloudBowTool");
                    string PSITE2 = findsetting.FindValueOf("CloudBowTool settings");
                    finalmac = CMDwrite(PSITE1 + " -s " + PSITE2 + " -i " + ip2 + " -m " + mac1.ToLower(), @"C:/Pracovni/AT/Scriptfiles/CloudBowTool/");//když je pouze 1 větev
                }
                // Success is recognised only by this exact text in the tool's output, not by an
                // exit code.
                if (finalmac.Contains("Setting mac addresses ended."))
                {
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                    return true;
                }
                else
                {
                    // The single retry starts over from the server lookup, so a MAC assigned on
                    // the first pass is found as already stored.
                    if (_try == 0)
                    {
                        _try++;
                        Writelog("Opakuji.");
                        continue;
                    }
                    ShowError("Set MAC ERROR.");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return false;
                }
            }



        }
        /// <summary>
        /// Runs one command line through cmd.exe in the given folder and returns what it printed to
        /// standard output; the output is also written to the log.
        /// </summary>
        private string CMDwrite(string arguments, string workingdirectory)
        {
            Process process = new Process();
            process.StartInfo.FileName = "CMD.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.ErrorDialog = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.WorkingDirectory = workingdirectory;

            string ReturnValue = "";

            process.Start();
            // The command is written to cmd's input. Closing the input afterwards lets cmd reach
            // end of input and exit once the command finishes.
            process.StandardInput.WriteLine(arguments);
            process.StandardInput.Flush();
            process.StandardInput.Close();
            // Both output streams are read in the background, so a full pipe cannot stall the
            // command. Waits at most 20 s for standard output to end; otherwise the result is
            // empty.
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            process.StandardError.ReadToEndAsync();
            if (output.Wait(20000))
            {
                ReturnValue = output.Result;
            }
            Writelog(ReturnValue);

            process.Dispose();
            return ReturnValue;
        }

        //Bod 7 - Funkce pro Lockovani JTAG a RS čtečkou nebo bootloaderem
        //--------------------------UNLOCKING RT12102 RT I.MXRT1021 RESET and Halt ---------------

        private void ShowShortcut()
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            FormWhatDoNext what = new FormWhatDoNext("Proveďte zkrat jehlou na DPS a vyčkejte na rozsvícení LED.\r\n Po rozsvícení LED odstraňte jehlu  - nesmí žádná led blikat!", "", "", "Provedu zkrat do 10 s.", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, @"L:\WORK-Elektro\ISO\VYROBKY\8000\PN8249\automat\zkrat.jpg");
            what.ShowDialog();
            Thread.Sleep(10000);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(5000);
        }


        private void UploadLockingprogram(string serialport)
        {

            string writeFile = CMDwrite("sdphost -t 8000 -p " + serialport + ",115200 -j -- write-file 539001344 ./" + "ivt_flashloader.bin");
            if (!writeFile.Contains("write-file"))
            {
                ShowError("CMD error");
                return;
            }
            else if (!writeFile.Contains("HAB disabled"))
            {
                ShowError("CMD error");
                return;
            }
            writeFile = CMDwrite("sdphost -t 50000 -p " + serialport + ",115200 -j -- jump-address 539001344");
            if (!writeFile.Contains("jump-address"))
            {
                ShowError("CMD error");
            }
            if (!writeFile.Contains("HAB disabled"))
            {
                ShowError("CMD error");
                return;
            }
            writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 0");
            if (!writeFile.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
                return;
            }
            writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 1");
            if (!writeFile.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
                return;
            }
            writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 2");
            if (!writeFile.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
                return;
            }
        }

        private void LockJTAG(string serialport, TreeNode node)
        {

            datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=prirad_heslo&pn_finalniho_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            //output :rozdelenaradka[0] obsahuje OK|ERROR
            string hash = "";
            string appHash0StrNoPrefix = "";
            string lowerHASH = "";
            string upperHASH = "";
            string[] rozdelenaradka = datafromserver[0].Split(new[] { ";" }, StringSplitOptions.None);
            hash = rozdelenaradka[1];
            Writelog("Hash from management: " + rozdelenaradka[1]);
            if (rozdelenaradka[0].ToUpper().Contains("OK"))
            {
                byte[] ba = System.Text.Encoding.ASCII.GetBytes(hash);
                foreach (byte vr in ba)
                {
                    Writelog(vr.ToString());
                    appHash0StrNoPrefix += vr.ToString("x");
                }
                Writelog(appHash0StrNoPrefix);
            }
            else
            {
                ShowError("Prideleni hash z managementu - ERROR");
                node.Checked = false;
                return;
            }
            lowerHASH = appHash0StrNoPrefix.Substring(6, 8);
            upperHASH = "00" + appHash0StrNoPrefix.Substring(0, 6);
            Writelog("Lower HASH : " + lowerHASH);
            Writelog("Upper HASH : " + upperHASH);
            //WRITE UPPER AND LOWER HALF FROM STRING

            string writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 6 04400000");
            if (!writeFile.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
                node.Checked = false;
                return;
            }
            Writeprotocol("LOCK", "Proběhlo uzamčení JTAG", "OK");

            writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 32 " + lowerHASH);
            if (!writeFile.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
                node.Checked = false;
                return;
            }
            writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 33 " + upperHASH);
            if (!writeFile.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
                node.Checked = false;
                return;
            }
            writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 6");
            if (!writeFile.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
                node.Checked = false;
                return;
            }
            else
            {
                //overení Zaebsaného fusu
                string convert = Convert.ToString(Convert.ToInt32(lowerHASH, 16), 10);
                Writelog("overeni " + convert);

                writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 32");
                if (!writeFile.Contains(convert))
                {
                    ShowError("CMD error overeni");
                    node.Checked = false;
                    return;
                }
                else if (!writeFile.Contains("0 (0x0) Success."))
                {
                    ShowError("CMD error");
                    node.Checked = false;
                    return;
                }
                convert = Convert.ToString(Convert.ToInt32(upperHASH, 16), 10);
                Writelog("overeni " + convert);
                writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 33");
                if (!writeFile.Contains(convert))
                {
                    ShowError("CMD error overeni");
                    node.Checked = false;
                    return;
                }
                else if (!writeFile.Contains("0 (0x0) Success."))
                {
                    ShowError("CMD error");
                    node.Checked = false;
                    return;
                }

            }
            writeFile = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 0 00000040");
            if (!writeFile.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
                node.Checked = false;
                return;
            }
            Writeprotocol("LOCK", "Proběhlo uzamčení UARTu", "OK");
            //--------------------Všechny kroky proběhly, kontrola je úspěšná a deska je připravena pro další test(.Checked = False)
            node.BackColor = Color.LightGreen;
            node.Checked = false;
        }
        private string CMDwrite(string arguments)
        {
            Process process = new Process();
            process.StartInfo.FileName = "CMD.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.ErrorDialog = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.WorkingDirectory = @"C:/Pracovni/AT/Tempfiles/zamykani_JTAGu_iMX_RT/";

            string ReturnValue = "";

            process.Start();
            process.StandardInput.WriteLine(arguments);
            process.StandardInput.Flush();
            process.StandardInput.Close();
            process.WaitForExit(10000);
            ReturnValue = process.StandardOutput.ReadToEnd();
            writeconsole(ReturnValue);


            return ReturnValue;
        }



        //Inicializace zdroje RIGOL
        private bool StartTestRigol()
        {
            try
            {
                Writelog("Připojení zdroje.");
                // The supply's address is taken from the "RigolDP832AIP" setting.
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
                Thread.Sleep(100);
                Writelog("Identifikace zdroje.");
                // `*IDN?` is the standard SCPI identification query. Only a reply naming the
                // expected model is accepted before any output is configured.
                RIGOLDP832A.writeLine("*IDN?");
                string IDNstr = RIGOLDP832A.readLine();

                if (IDNstr.Contains("RIGOL TECHNOLOGIES,DP832A"))
                {

                    // Sets CH1 to 24 V with a 1 A limit and switches it off; the tasks later
                    // switch only CH1 on and off.
                    RIGOLDP832A.writeLine(":INST CH1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 24");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                    // CH2 is set to 0 V with a 1 A limit and left off.
                    RIGOLDP832A.writeLine(":INST CH2");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 0");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                    return true;
                }
                else
                {
                    Writelog("Power source RigolDP832 not connected!");
                    System.Windows.Forms.MessageBox.Show("Power source RigolDP832 not connected!");
                    return false;
                }

                

            }
            catch (Exception exp)
            {
                // Connection or read failures are logged and shown but not rethrown; `Start` then
                // closes the form.
                Writelog("Power source RigolDP832 not connected! " + exp.ToString());
                System.Windows.Forms.MessageBox.Show("Power source RigolDP832 not connected!\r\n" + exp.ToString());
                return false;
            }
        }
    }
}
