/*
 * Runs the production test of one board set from the form's Load event: Start scans the main, PLC
 * and LED board codes, then Test walks the checked tree nodes in fixed order, each step painting
 * its node green or red and clearing its checkbox. Steps share one PLC client, the lab supply
 * object, the MAC strings and the last server reply in datafromserver. The first failure goes
 * through ShowError, which sets the error flag and unchecks every node, so the later steps are
 * skipped. EndTest then uploads protocol and log and powers off, and CreateLabel records the
 * firmware only when no error occurred.
 */
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using RIGOL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;
using NetworkInterfaceType = System.Net.NetworkInformation.NetworkInterfaceType;
using OperationalStatus = System.Net.NetworkInformation.OperationalStatus;
using UnicastIPAddressInformation = System.Net.NetworkInformation.UnicastIPAddressInformation;
using System.Net.NetworkInformation;

namespace AutoTester3
{
    public partial class FormE1_DMIDI : Form
    {
        /// <summary>
        /// Cleared at the start of every pass of the Start loop, so nothing from a previous board
        /// set is carried over.
        /// </summary>
        public static string mac ="";
        public FormE1_DMIDI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Helpers used throughout: findsetting looks up named fixture settings, and SERVER sends
        /// relative requests to the server and returns the reply as text, which the callers split
        /// into lines.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// One client instance serves every PLC step; because resetnapajeni, uploadProject and the
        /// RS485 tests disconnect it, each later step connects and logs in again on its own before
        /// using it.
        /// </summary>
        private SharkTcpClient client =
            new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), default(ProtocolParser.ChecksumType));

        /// <summary>
        /// Station address passed to every client call; the whole test talks to a single PLC.
        /// </summary>
        private byte plcAddr = 1;
        private RIGOL_DP8xx RIGOL_DB832A = new RIGOL_DP8xx();
        private UInt16[] values = new UInt16[1];
        /// <summary>
        /// Set only by ShowError, reset at the start of Test; EndTest uses it to pick the result
        /// colour and uploads, and CreateLabel skips the server record when it is true.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Result codes from testcom: 1 to 4 name the pattern that arrived, 5 means nothing usable
        /// was read, because the port did not open or the read timed out.
        /// </summary>
        private int com1 = 0;
        private int com2 = 0;
        /// <summary>
        /// Filled by reference from the supply's channel 1 power reading; MinPowerTest compares it
        /// against its fixed window.
        /// </summary>
        private double minpower;

        public enum UPLCInternalBusDriverCommand : byte
        {
            Range = (byte)1,
            CalibrateOffset = (byte)2,
            CalibrateSpan = (byte)3,
            UseRangesFromWeb = (byte)4,
            ReadAI = (byte)5,
        }

        /// <summary>
        /// mac1 holds the 12-hex-digit address taken from the server by ReadMAC and later parsed by
        /// SetConfiguration; mac2 is always mac1 plus one.
        /// </summary>
        private string mac1 = "";
        private string mac2 = "";
        /// <summary>
        /// Address pinged by TESTETH2 to prove that the second network port is alive.
        /// </summary>
        private string IP2 = new FindSettings().FindValueOf("BoardIP2");

        /// <summary>
        /// The three scanned serial codes; the main board code is used for uploads, labels and the
        /// firmware record, the PLC board code for the MAC lookup.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSplcserialnumber;
        private string DPSledserialnumber;
        /// <summary>
        /// Sent unchanged as the address id in the firmware record built by CreateLabel.
        /// </summary>
        private string ADDRESSID = "0";
        /// <summary>
        /// Holds the chosen firmware id followed by a semicolon, which CreateLabel strips before
        /// sending.
        /// </summary>
        private string uploadedFWID = "";
        /// <summary>
        /// Last server reply split into lines; callers treat element 0 as the status or value line,
        /// and rozdelenaradka holds one line split at semicolons.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// Once the operator declines a label after a good test, this stays false and the print
        /// prompt is not offered again while this form lives.
        /// </summary>
        private bool printlabel = true;

        /// <summary>
        /// The whole test session runs inside the Load handler, which returns only when Start
        /// returns.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Raised when the barcode dialog closes; Invoke runs the follow-up on the form's UI
        /// thread.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        private delegate void BarCodeEnd();

        /// <summary>
        /// Accepts only a six-character code in FormStart.barcode; an empty or null code does
        /// nothing. On success it puts a module header on top of the protocol and prepends the
        /// protocol to a per-serial text file, so the newest run is always first; on a wrong length
        /// it opens a new barcode dialog whose close lands here again, repeating until six
        /// characters are read.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" & FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    Writelog("Serial number: " + FormStart.barcode.ToString());
                    // The current protocol is saved first so the header lines end up above the
                    // existing text.
                    string progreso = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tMXIO  " + "\r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " " + "\r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " " + "\r\n");
                    TbProtokol.AppendText(progreso);

                    try
                    {
                        string Sfile = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder progres = new StringBuilder();
                        // The reader is disposed before the writer opens the same file, so the
                        // file is never held twice; the combined text is built in memory in
                        // between.
                        using (StreamReader sr = new StreamReader(Sfile))
                        {
                            progres.AppendLine(TbProtokol.Text);
                            // Separator between this run and the earlier content of the file.
                            progres.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            progres.Append(sr.ReadToEnd());

                            sr.Close();
                        }
                        using (StreamWriter sw = new StreamWriter(Sfile))
                        {
                            sw.Write(progres.ToString());
                        }
                    }
                    catch
                    {
                        // Any failure above, for example when no file exists yet for this serial,
                        // ends here and the file is written from scratch with only the current
                        // protocol.
                        string file = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter soubor = new StreamWriter(file);
                        soubor.WriteLine(TbProtokol.Text);
                        soubor.Close();
                    }
                }
                else
                {
                    // Zobrazi okno se zpravou a tlacitkem
                    string message = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    // Zobrazeni okna
                    DialogResult result;
                    result = MessageBox.Show(message, caption, buttons);

                    //stiskli OK okno se zavre a opet se vyvola nacitani carkodu
                    FormBarCode frmBarCode = new FormBarCode(6);
                    frmBarCode.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    frmBarCode.Show();
                }
            }
        }

        /// <summary>
        /// Začátek Testu
        /// </summary>
        private void Start()
        {
            // Counts failed scans across all three boards and across retries of one board set;
            // every failed scan restarts the pass from the main board, and the third failure leads
            // to Close.
            int i = 0;
            bool opakovat;

            this.Text = FormStart.moduleNAME;
            // The picture helper is given the right-hand panel and the form name to fill.
            findpic.FIND("automat", this.splitContainer5.Panel2, this.Name);
            do
            {
                // Each pass starts with a clean state: result button hidden, firmware id and
                // static address cleared, a fresh protocol and log.
                opakovat = false;
                //skryje button
                this.BtInfo.Visible = false;
                this.uploadedFWID = "";
                FormE1_DMIDI.mac = "";

                //vytvoří protokol
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                //zaškrtne vsechny testy
                foreach (TreeNode tn in treeView1.Nodes)
                {
                    tn.Checked = true;
                    tn.BackColor = Color.LightGray;
                }

                treeView1.SelectedNode = null;
                treeView1.Refresh();
                // Fixture power is switched off before the operator inserts boards; StartTestRigol
                // then sets the limits and leaves the output off until MinPowerTest switches it
                // on.
                RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), ShowError);
                RIGOL_DB832A.CH1_Set_OFF();
                Thread.Sleep(500);
                StartTestRigol();
                // The shared code is cleared before each dialog so a cancelled scan yields null
                // rather than the previous board's code, which the check below treats as a failed
                // scan.
                FormStart.qrcode = null;
                FormQRCode frmQr = new FormQRCode("Zapoj a načti základní DPS");
                frmQr.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;

                // PadLeft only affects the protocol text: a four-digit code gets two leading
                // zeros, and a null code is logged as six zeros. The line is written as OK before
                // the check below.
                Writeprotocol("AUT", "Set main board serial code: " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");
                Writelog("Načtena základní deska: " + DPSmainserialnumber);

                // Empty, null and all-zero codes are rejected; for example a first failed scan
                // sets i to 1 and restarts the pass, the third one calls Close.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
                {
                    i++;
                    if (i < 3)
                    {
                        opakovat = true;
                        continue;
                    }
                    else
                    {
                        //ukončení
                        Close();
                        return;
                    }
                }

                FormStart.qrcode = null;
                frmQr = new FormQRCode("Načti procesorovou DPS");
                frmQr.ShowDialog();
                DPSplcserialnumber = FormStart.qrcode;

                Writeprotocol("AUT", "Set PLC board serial code: " + (DPSplcserialnumber ?? "").PadLeft(6, '0'), "OK");
                Writelog("Načtena PLC deska: " + DPSplcserialnumber);

                if (DPSplcserialnumber == "" || DPSplcserialnumber == null || DPSplcserialnumber == "000000")
                {
                    i++;
                    if (i < 3)
                    {
                        opakovat = true;
                        continue;
                    }
                    else
                    {
                        //ukončení
                        Close();
                        return;
                    }
                }

                FormStart.qrcode = null;
                frmQr = new FormQRCode("Načti desku s ledkami.");
                frmQr.ShowDialog();
                DPSledserialnumber = FormStart.qrcode;            
                Writeprotocol("AUT", "Set LED board serial code: " + (DPSledserialnumber ?? "").PadLeft(6, '0'), "OK");
                Writelog("Načtena LED deska: " + DPSledserialnumber);

                if (DPSledserialnumber == "" || DPSledserialnumber == null || DPSledserialnumber == "000000")
                {
                    i++;
                    if (i < 3)
                    {
                        opakovat = true;
                        continue;
                    }
                    else
                    {
                        //ukončení
                        Close();
                        return;
                    }
                }
                // Test runs every checked step; the dialog after it decides whether another board
                // set follows.
                Test();
                FormWhatDoNext frm6 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                frm6.ShowDialog();

                // Each case sets FormStart.work for the caller; cases 2 and 3 close the form, case
                // 4 keeps it open.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        i = 0;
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

                // A result of 1 also marks the loop for another pass, so the do-while starts a new
                // board set with fresh scans.
                if (FormStart.returnvalue == 1)
                {
                    opakovat = true;
                    continue;
                }
                

                //zde precte, co se provede dale, pokud se ma pokacovat mechanickya vrati se do struktury
                if (FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical";
                    this.Close();
                }
                //zavreni okna
                if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    this.Close();
                }
                //pokracovat v programu
                if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
            } while (opakovat);
        }

        /// <summary>
        /// Zde jsou definovány všechny testy, které se budou provádět
        /// </summary>
        private void Test()
        {
            //aktualizuje čitač testů
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            //nastavi dokud se neprovede cely test, je error false
            error = false;


            // Nodes are addressed by index, so the order of nodes built in InitializeComponent
            // decides which step each index runs; reordering them there changes the test order.
            if (treeView1.Nodes[0].Checked == true)
            {
                //TestPowerIn
                MinPowerTest(treeView1.Nodes[0]);
                Application.DoEvents();
            }
            // Node 1 runs four steps in this order: firmware lookup, MAC lookup, project upload,
            // then a power cycle that leaves the client connected and logged in for the following
            // steps. ReadMAC colours and unchecks this node itself.
            if (treeView1.Nodes[1].Checked == true)
            {
                //UploadTestPrju
                FindDummyFWs(FormStart.moduleID);
                ReadMAC(treeView1.Nodes[1]);
                uploadProject();
                resetnapajeni();
                Application.DoEvents();
            }
            // Needs mac1 from ReadMAC, so it relies on node 1 having run in the same pass.
            if (treeView1.Nodes[2].Checked == true)
            {
                //UploadConfig
                SetConfiguration(treeView1.Nodes[2]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[3].Checked == true)
            {
                //TestRTC
                RTC(treeView1.Nodes[3]);
                Application.DoEvents();
            }
            // Both serial links report into the same node; the second result overwrites the colour
            // of the first.
            if (treeView1.Nodes[4].Checked == true)
            {
                //Test RS485
                testKomunikace1(treeView1.Nodes[4]);
                testKomunikace2(treeView1.Nodes[4]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[5].Checked == true)
            {
                //Test Display
                TESTDisplay(treeView1.Nodes[5]);
                Application.DoEvents();
            }
            // The factory reset in FinalniNastaveni runs only together with the network test, so
            // it is skipped when an earlier error has unchecked this node.
            if (treeView1.Nodes[6].Checked == true)
            {
                //TestETH2
                TESTETH2(treeView1.Nodes[6]);
                FinalniNastaveni();
                Application.DoEvents();
            }

            //ukoncíme test, ulozime log
            EndTest();
            Application.DoEvents();
            CreateLabel(FormStart.moduleID);
            Application.DoEvents();
        }

        /// <summary>
        /// Po kazdém testu, nebo při chybě pošle data na server a vypne power napájený fixturu
        /// </summary>
        private void EndTest()
        {
            // Protocol and log are uploaded under each of the three serial codes, six uploads in
            // all, each carrying the error flag.
            try
            {
                //ulozidata na server
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "log", TbLog.Text, error);

                //vypne napájením fixturu
                RIGOL_DB832A.CH1_Set_OFF();

                Writelog("Power source OFF");
                Thread.Sleep(1000);
                RIGOL_DB832A.Unlock();


                // Green OK or red ERROR in the large button; on error the log text is also emailed
                // under the form name.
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
            catch (InvalidCastException)
            {

                MessageBox.Show("Resource selected must be a message-based session");
            }

            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            FormWhatDoNext frmEND;
            // The end dialog wording and colour depend on error; it is created, shown until the
            // operator closes it and then closed.
            if (error)
            {
                frmEND = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, "");
                frmEND.ShowDialog();
            }
            else
            {
                frmEND = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen, "");
                frmEND.ShowDialog();
            }
            frmEND.Close();
        }

        /// <summary>
        /// resetNapájení testovaného modulu
        /// </summary>
        /// <returns></returns>
        private bool resetnapajeni()
        {
            // Waits 5 s, drops the PLC session, power-cycles the module and reconnects; it always
            // returns true and reports failures only in the log, except a failed disconnect, which
            // goes through ShowError.
            Writelog("Čekám 5s");
            System.Threading.Thread.Sleep(5000);
            try
            {
                client.Disconnect();
                Writelog("PLC odpojení.");
            }
            catch
            {
                Writelog("Nepodařilo se odhlásit.");
                ShowError("Nebylo možné se připojit!");
            }
            RIGOL_DB832A.CH1_Set_OFF();
            Writelog("Vypnutí napájení k modulu");
            // Runs arp -d through cmd.exe to clear the PC's address cache so the module's hardware
            // address is learned again after restart; the process is not awaited, and the 3-second
            // wait follows before power comes back.
            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.WindowStyle = ProcessWindowStyle.Normal;
            psi.FileName = "cmd.exe";
            psi.Arguments = "/C arp -d";
            p.StartInfo = psi;
            p.Start();
            Writelog("Vyčištění arp tabulky.");
            System.Threading.Thread.Sleep(3000);
            RIGOL_DB832A.CH1_Set_ON();
            Writelog("Zapnutí napájení k modulu");

            // Boot wait of 15 s before the connect and login below.
            System.Threading.Thread.Sleep(15000);
            Writelog("Start up - OK");
            try
            {
                client.Connect((IConnectionParameters)new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Připojení a přihlášení plc selhalo.");
            }
            return true;
        }

        /// <summary>
        /// Zde se provádí upload výchozího PLC projektu
        /// </summary>
        /// <returns></returns>
        private bool uploadProject()
        {
            // Any earlier session is dropped first, ignoring errors, so the connect below starts
            // from a known state.
            try
            {
                client.Disconnect();
            }
            catch { }
            try
            {
                client.Connect((IConnectionParameters)new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Připojení a přihlášení plc selhalo.");
            }
            //zastavit RT
            try
            {
                // The application must be stopped and the PLC must reach the Config state before a
                // new project is sent.
                client.StopPlcApplication(plcAddr);
                Writelog("zastavení chodu RT");
                this.WaitForState(client, plcAddr, EvaluatorState.Config);
            }
            catch (Exception ex)
            {
                Writelog("nezastavil se RT" + ex.Message.ToString());
            }


            //najde testovací projekt                
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Testovací projekt - parametr 73: " + datafromserver[0]);
            if (!datafromserver[0].Contains("error"))
            {
                string path = datafromserver[0];
                Writelog("Byl nalezen testovací projekt " + path);
                using (FileStream fileToSend = new FileStream(path, FileMode.Open))
                {
                    try
                    {
                        Writelog("Nahrávání projektu...");
                        // The whole file is streamed to the fixed target with its length as
                        // UInt32; on failure the method logs, reports through ShowError and
                        // returns false.
                        client.SendData(plcAddr, fileToSend, "/sys/sexm", (UInt32)fileToSend.Length, DateTime.UtcNow, CancellationToken.None);
                        Thread.Sleep(2000);
                        Writelog("Proběhlo nahrání projektu");
                    }
                    catch (Exception ex)
                    {
                        Writelog("Neproběhlo nahrání projektu!" + ex.Message.ToString());
                        ShowError("Neproběhlo nahrání projektu!" + ex.Message.ToString());
                        return false;
                    }
                }
                try
                {
                    // The new image must be accepted before the PLC is started; a failure here is
                    // only logged and the start sequence below still runs.
                    client.AcceptNewImage(plcAddr, false, true);
                    Writelog("Byl akceptován nový image");
                }
                catch (Exception ex)
                {

                    Writelog("Nebyl akceptován nový image" + ex.Message.ToString());
                }
                try
                {
                    // Order matters: wait for Config, start in commissioning mode, wait for
                    // RunCommission, then create the boot project and wait 45 s before logging out
                    // and disconnecting.
                    WaitForState(client, plcAddr, EvaluatorState.Config);
                    Thread.Sleep(500);
                    client.StartPlcApplication(plcAddr, RunMode.Commission, false, false);
                    Writelog("Set commissioning mode.");
                    WaitForState(client, plcAddr, EvaluatorState.RunCommission);
                    Writelog("Run commissioning mode.");

                    client.CreateBootProject(plcAddr, 0);
                    Writelog("Vytváření boot projektu");
                    Writelog("Čekání 45s");
                    Thread.Sleep(45000);

                    client.Logout(plcAddr);
                    client.Disconnect();
                    Writelog("Odpojení.");
                }
                catch
                {
                    Writelog("Nepodařilo se spustit a nastavit boot projekt.");
                }
                return true;
            }
            else
            {
                // A missing project is reported through ShowError, which skips all later steps.
                Writelog("Nebyl nalezen testovací projekt " + datafromserver[0]);
                ShowError("Nebyl nalezen testovací projekt " + datafromserver[0]);
                return false;
            }


        }

        /// <summary>
        /// Nastaví losovatelnou konfigurace do PLC
        /// </summary>
        /// <param name="node"></param>
        private void SetConfiguration(TreeNode node)
        {
            // Server parameter 140 gives the configuration file path; when the reply contains
            // "error" nothing is sent, and the node keeps its state and checkbox.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=140", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (!datafromserver[0].Contains("error"))
            {
                string path = @datafromserver[0];
                Writelog("Konfigurace parametr 140: " + datafromserver[0]);

                Writelog("MAC1:" + mac1);

                // mac1 is read as hexadecimal, for example "0000000000FF" gives 255; that number,
                // fixed credentials and the file contents go to SetBasicInfo.
                long decValue = long.Parse(mac1, System.Globalization.NumberStyles.HexNumber);
                uint uiResult = (uint)client.SetBasicInfo(plcAddr, decValue, "admin", "rw",File.ReadAllBytes(path));
                System.Threading.Thread.Sleep(10000);
                // A zero result counts as success; any other value paints the node red and goes
                // through ShowError. The 10-second wait above runs in both cases.
                if (uiResult == 0)
                {
                    Writelog("Konfigurace proběhla.");
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Konfigurace neproběhla!");
                    node.BackColor = Color.Red;
                    ShowError("Konfigurace neproběhla!");
                }
                node.Checked = false;
            }
        }

        /// <summary>
        /// Najde MAc adresu z výroby v databázi managementu
        /// </summary>
        /// <param name="node"></param>
        private void ReadMAC(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog(datafromserver[0]);
            if (!datafromserver[0].Contains("error"))
            {
                rozdelenaradka = datafromserver[1].Split(';');
                // A record with exactly eight fields and a non-empty last field already holds
                // addresses separated by tildes, and the first one is reused; otherwise a new
                // address is requested and the whole reply is taken as mac1.
                if (rozdelenaradka.Length == 8  && rozdelenaradka[7] != "")
                {
                    //obsahuje jiz ulozenou mac v managementu
                    string[] macTMP = rozdelenaradka[7].Split('~');
                    mac1 = macTMP[0];
                    Writelog("DPS: " + DPSplcserialnumber + " Již obsahuje MAC adresu v managementu: " + mac1);
                }
                else
                {
                    //pride si pro mac adresu do management
                    mac1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSplcserialnumber + " byla vygenerována nová mac adresa v managementu: " + mac1);
                }
                // mac2 is mac1 plus one, written as 12 uppercase hex digits; for example
                // "0000000000FF" becomes 256 and then "000000000100".
                long decValue = long.Parse(mac1, System.Globalization.NumberStyles.HexNumber);
                long value = decValue + 1;
                mac2 = value.ToString("X12");
                Writelog("DPS: " + DPSplcserialnumber + " Obsahuje MAC adresu 1: " + mac1);
                Writelog("DPS: " + DPSplcserialnumber + " Obsahuje MAC adresu 2: " + mac2);
                treeView1.Nodes[1].BackColor = Color.LightGreen;
                treeView1.Nodes[1].Checked = false;
            }
            else
            {
                // The server error text is shown through ShowError, which sets error and unchecks
                // the remaining tests.
                ShowError(datafromserver[0]);
                treeView1.Nodes[1].BackColor = Color.Red;
                treeView1.Nodes[1].Checked = false;
            }
        }

        /// <summary>
        /// Po chybe se vypise log a protokol, nastavi error false, vytiskne se štítek
        /// </summary>
        /// <param name="chyba"></param>
        private void ShowError(string chyba)
        {
            // Only the first error of a run is handled; later calls do nothing because error is
            // already true.
            if (!error)
            {
                FormWhatDoNext frm = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                frm.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                       string ma = "ERROR: ";
                        // Padding to 130 characters guarantees both Substring calls stay in range:
                        // a 20-character message gives a first frame of the message plus 40 spaces
                        // and a second frame of 70 spaces. Text beyond 130 characters is not
                        // printed.
                        chyba = chyba.PadRight(130, ' ');
                        string ramecek1 = chyba.Substring(0, 60);
                        string ramecek2 = chyba.Substring(60, 70);
                        string uzivatel = FormStart.uzivatelJmeno;
                        string cas = DateTime.Now.ToString();
                        string serialnumber = DPSmainserialnumber;
                        string znackaT = DPSmainserialnumber;
                        string oznaceniT = "ERROR";
                        string pocetkopi = "1";
                        string tiskarna = FormStart.printerNAME;

                        // The error label carries the main board code as both serial and mark.
                        SERVER.Print(ma, ramecek1, ramecek2, uzivatel, cas, serialnumber, znackaT, oznaceniT, pocetkopi, tiskarna);
                        break;
                    default:
                        break;
                }
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Unchecking every node makes Test skip all remaining steps, and error blocks the
                // firmware record in CreateLabel.
                foreach (TreeNode tn in treeView1.Nodes)
                {
                    tn.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Najde si FW pro dany modul
        /// </summary>
        /// <param name="moduleid"></param>
        /// <returns></returns>
        private bool FindDummyFWs(string moduleid)
        {
            // The reply lists the module's firmware rows after a header line; an empty reply
            // splits into one empty string, so a Length of 1 or less means nothing was found.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            //kontrola pocet - 1 protoze je tam jeste hlavicka a prazdna promena
            if (datafromserver.Length > 1)
            {
                // The header line is blanked so the loop below skips it like an empty line.
                datafromserver[0] = "";

                int i = 0;
                FormStart.FW = new string[(datafromserver.Length - 1), 4];
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(';');

                        // Only rows whose fifth field equals "U99" are taken; with several matches
                        // the last one wins, and i numbers the non-empty rows for the log.
                        if (rozdelenaradka[4] == "U99") //dummy soubor FW
                        {
                            //prepise pro jistotu na posledni FW
                            uploadedFWID = rozdelenaradka[0] + ";";
                            Writelog("Nalezený dummy FW #" + i.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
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

        /// <summary>
        /// nastartuje Rigolku
        /// </summary>
        private void StartTestRigol()
        {
            // The same error callback is passed as in Start, so connection problems are reported
            // through ShowError.
            RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), this.ShowError);
            System.Threading.Thread.Sleep(100);
            string idn;
            RIGOL_DB832A.GetIDN(out idn);
            // The identification reply must contain the expected model string; only then are the
            // channel 1 limits set, current 1 and voltage 24, with the output left off. A mismatch
            // shows a message box and the run continues.
            if (idn.Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected!");
                RIGOL_DB832A.CH1_SetCurrent(1);
                System.Threading.Thread.Sleep(100);
                RIGOL_DB832A.CH1_SetVoltage(24);
                System.Threading.Thread.Sleep(100);
                RIGOL_DB832A.CH1_Set_OFF();
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }
        }

        /// <summary>
        /// čeká, dokud se PLCka nenastartuje do daného stavu
        /// </summary>
        /// <param name="client"></param>
        /// <param name="plcAddr"></param>
        /// <param name="stateToWaitFor"></param>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            // Polls the PLC statistics every 500 ms and returns once the state matches; the first
            // poll always runs and each poll is followed by the wait.
            PlcStatistics plcStatistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStatistics);
                string exe = Convert.ToString(plcStatistics.EvalState);
                System.Threading.Thread.Sleep(500);
            } while (plcStatistics.EvalState != stateToWaitFor);
        }

        /// <summary>
        /// čeká, dokud se PLCka nenastartuje do jednoho z daných stavů
        /// </summary>
        /// <param name="client"></param>
        /// <param name="plcAddr"></param>
        /// <param name="stateToWaitFor"></param>
        /// <param name="stateToWaitFor2"></param>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            // Same polling as the single-state overload, but either of the two states ends the
            // wait.
            PlcStatistics plcStatistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStatistics);
                string exe = Convert.ToString(plcStatistics.EvalState);
                System.Threading.Thread.Sleep(500);
            } while (plcStatistics.EvalState != stateToWaitFor && plcStatistics.EvalState != stateToWaitFor2);
        }

        /// <summary>
        /// zapíše log
        /// </summary>
        /// <param name="message"></param>
        private void Writelog(string message)
        {
            // Each line gets the current date and time; DoEvents and Refresh let the log repaint
            // while the long blocking steps run on the UI thread.
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            System.Windows.Forms.Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// zapíše protokol
        /// </summary>
        /// <param name="fce"></param>
        /// <param name="message"></param>
        /// <param name="Status"></param>
        private void Writeprotocol(string fce, string message, string Status)
        {
            //naplneni radku protokolu
            string btext = fce + ": " + message;
            // Pads the text to 70 characters so the status column lines up: "PWR: " plus a
            // 25-character message is 30 characters and gets 40 spaces; text of 70 characters or
            // more is not padded.
            int delka = 70 - btext.Length;
            string b = btext;
            for (int i = 0; i < delka; i++)
            {
                b = b + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + b + "|" + Status + "|\r\n");
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Collects the IPv4 addresses of all network interfaces that are up; interfaces in any
        /// other state and IPv6 addresses are skipped.
        /// </summary>
        private static List<IPAddress> GetLocalAddresses()
        {
            List<IPAddress> result = new List<IPAddress>();

            foreach (NetworkInterface inf in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (inf.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation info in inf.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            result.Add(info.Address);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///  nastaví com port a testuje outputy na prijmutou 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="com"></param>
        /// <returns></returns>
        private int testcom(int port, string com)
        {
            // Opens the named port at 9600 baud, 8 data bits, no parity, one stop bit, with a
            // 12-second read timeout, waits for one of four fixed patterns and answers the first
            // port message it matches. An open failure is logged and gives result 5.
            SerialPort RS485 = new SerialPort();

            if (RS485.IsOpen == false)
            {
                try
                {
                    RS485.PortName = com;
                    RS485.Close();
                    RS485.Handshake = Handshake.None;
                    RS485.BaudRate = 9600;
                    RS485.DataBits = 8;
                    RS485.Parity = Parity.None;
                    RS485.StopBits = StopBits.One;
                    RS485.WriteBufferSize = 30000;
                    RS485.Open();
                    RS485.DiscardOutBuffer();
                    RS485.DiscardInBuffer();
                    RS485.ReadTimeout = 12000;
                    Writelog("Pripojen " + com);
                }
                catch
                {
                    Writelog("Nepodarilo se pripojit " + com);
                    return 5;
                }
            }
            else
            {
                Writelog("Port je již otevřen " + com);
                RS485.Close();
                RS485.Open();
            }
            // Data already waiting in the receive buffer is read and dropped so old bytes do not
            // reach the pattern check.
            string existuje = RS485.ReadExisting();


            //inicializace RS485 komunikace
            int incomingData;

            int vysl = 5;
            string messages = "";
            string hex;
            // Bytes are appended as two hex digits each; the loop ends once any of the four
            // patterns is present and at least 16 hex digits, eight bytes, have been collected.
            do
            {
                incomingData = 0;
                try
                {
                    incomingData = RS485.ReadByte();
                    hex = String.Format("{0:X2}", incomingData);
                    messages += hex;
                }
                catch (Exception ex)
                {
                    Writelog("Exception " + ex);
                    vysl = 5;
                    break;
                }
            } while ((messages.IndexOf("0103000A", 0) <= -1 || messages.Length < 16) &&
                     (messages.IndexOf("0103000B", 0) <= -1 || messages.Length < 16) &&
                     (messages.IndexOf("0103000C", 0) <= -1 || messages.Length < 16) &&
                     (messages.IndexOf("0103000D", 0) <= -1 || messages.Length < 16));



            //0103000A - kanal 1 cti COM1
            if (messages.IndexOf("0103000A", 0) > -1)
            {
                byte[] Data_sendCOMStl = { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                RS485.Write(Data_sendCOMStl, 0, Data_sendCOMStl.Length);
                vysl = 1;
            }

            //0103000B - kanal 2 cti COM2
            if (messages.IndexOf("0103000B", 0) > -1)
            {
                byte[] Data_sendCOMStl = { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                RS485.Write(Data_sendCOMStl, 0, Data_sendCOMStl.Length);
                vysl = 2;
            }

            //0103000C - kanal 3
            if (messages.IndexOf("0103000C", 0) > -1)
            {
                byte[] Data_sendCOMStl = { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                RS485.Write(Data_sendCOMStl, 0, Data_sendCOMStl.Length);
                vysl = 3;
            }

            //0103000D - kanal 4
            if (messages.IndexOf("0103000D", 0) > -1)
            {
                byte[] Data_sendCOMStl = { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 };
                RS485.Write(Data_sendCOMStl, 0, Data_sendCOMStl.Length);
                vysl = 4;
            }
            Writelog("Odeslána odpověď po RS485: " + vysl.ToString());

            RS485.Close();
            Writelog("Odpojen " + com);
            return vysl;
        }

        /// <summary>
        /// změří napájecí voltáž
        /// </summary>
        /// <param name="node"></param>
        private void MinPowerTest(TreeNode node)
        {
            //Napajeni modulu
            node.BackColor = Color.LightGreen;

            // Power is switched on and left 10 s to settle before the power reading is taken.
            RIGOL_DB832A.CH1_Set_ON();
            System.Threading.Thread.Sleep(10000);
            RIGOL_DB832A.CH1_ReadPower(ref minpower);


            // Accepted window is strictly between 1.0 and 3.5 W, for example 2.1 passes while 3.5
            // fails.
            double minpowerlow = 1.0;
            double minpowerhigh = 3.5;
            if (minpower > minpowerlow & minpower < minpowerhigh)
            {
                Writelog("Min power(24V DC):  " + minpower.ToString() + "W, je v rozsahu od " + minpowerlow.ToString() + "W do " + minpowerhigh.ToString() + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower.ToString() + "W", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Min power(24V DC):  " + minpower.ToString() + "W, není v rozsahu od " + minpowerlow.ToString() + "W do " + minpowerhigh.ToString() + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower.ToString() + "W", "ERROR");
                ShowError("Min power (24V DC):  " + minpower.ToString() + "W" + " \t\t|BAD|");
                node.BackColor = Color.Red;

            }
            node.Checked = false;
        }

        /// <summary>
        /// Works like RTC but reports failures only to the log and protocol, then restarts the
        /// application in commissioning mode and waits for RunCommission; it always returns 130.
        /// </summary>
        private int nastavitDatum(TreeNode node)
        {
            // Reference time taken before any call, against which the read-back time is compared
            // in whole minutes.
            DateTime dt = DateTime.UtcNow;
            DateTime cas;
            //UTC  Time get -nejprve cte hned po pusteni
            try
            {
                cas = client.GetPlcUtcRtc(plcAddr);
                Writelog("Před nahráním času UTC." + cas.ToString());
            }
            catch
            {

            }
            try
            {
                client.Connect((IConnectionParameters)new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Připojení a přihlášení k PLC se nezdařilo!");
            }
            client.SetPlcUtcRtc(plcAddr, System.DateTime.UtcNow.ToUniversalTime());
            try
            {
                //UTC  Time set
                client.SetPlcUtcRtc(plcAddr, System.DateTime.UtcNow.ToUniversalTime());
                Writelog("Proběhlo zapsání času." + System.DateTime.UtcNow.ToUniversalTime().ToString());
            }
            catch
            {
                Writelog("Nastavení času se nezdařilo!");
                node.BackColor = Color.Red;
            }
            System.Threading.Thread.Sleep(1000);

            //UTC  Time get

            cas = client.GetPlcUtcRtc(plcAddr);
            try
            {
                cas = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + cas.ToString());
                Writelog("aktuální pc  čas UTC." + System.DateTime.UtcNow.ToUniversalTime().ToString());
                node.BackColor = Color.LightGreen;
                Writeprotocol("RTC", "Nastavení času", "OK");
            }
            catch
            {
                Writelog("Přečtení času se nezdařilo!");
                Writeprotocol("RTC", "Vyčtení času", "ERROR");
                node.BackColor = Color.Red;
            }
            //vyhodnotíme shodu
            long rozdilMinut = cas.Ticks / TimeSpan.TicksPerMinute - dt.Ticks / TimeSpan.TicksPerMinute;
            if (rozdilMinut != 0 && rozdilMinut != 1)
            {
                Writelog("Vyčtený čas neodpovídá nastavenému!");
                Writeprotocol("RTC", "Nastavení času", "ERROR");
            }
            System.Threading.Thread.Sleep(500);
            client.StartPlcApplication(plcAddr, RunMode.Commission, false, false);
            WaitForState(client, plcAddr, EvaluatorState.RunCommission);
            node.Checked = false;
            return 130;
        }

        /// <summary>
        /// Smaže v RT modulu upload project
        /// </summary>
        private void FinalniNastaveni()
        {
            //smazani PLC projektu nahraty pred zacatkem
            try
            {
                // Connects and logs in again, stops the application, waits for Config and resets
                // the PLC to factory defaults, which removes the test project uploaded earlier.
                client.Connect((IConnectionParameters)new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Nepodařilo se připojit a přihlásit plc.");
            }
            try
            {
                //zastavit RT
                client.StopPlcApplication(plcAddr);
                Writelog("zastavení chodu RT");
                this.WaitForState(client, plcAddr, EvaluatorState.Config);

                Writelog("Mazání projektu.");
                client.ResetToFactoryDefaults(plcAddr);

                try
                {
                    client.Logout(plcAddr);
                    System.Threading.Thread.Sleep(1000);
                }
                catch
                {
                    Writelog("Neproběhlo odhlášení");
                }
                try
                {
                    client.Disconnect();
                    System.Threading.Thread.Sleep(1000);
                }
                catch
                {
                    Writelog("Neproběhlo odpojení");
                }
                // Waits 20 s after logging out and disconnecting so the reset can finish; any
                // failure here is only logged and does not set the error flag.
                System.Threading.Thread.Sleep(20000);
                Writelog("Proběhlo smazání projektu.");
            }
            catch
            {
                Writelog("Nepodařilo se smazat projekt.");
            }
        }

        /// <summary>
        /// přiřadí v managemnetu FW a MAC
        /// </summary>
        /// <param name="idvyrobku"></param>
        private void CreateLabel(string idvyrobku)
        {
            // Runs only after an error-free test: the server records the firmware on the main
            // board with order item, address id, fixture setting and employee.
            if (!this.error)
            {

                Writelog("Uploaded FW iD : " + uploadedFWID);
                // The trailing semicolon of uploadedFWID is removed, for example "57;" is sent as
                // "57".
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + uploadedFWID.TrimEnd(';'), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Success only when the first reply line is exactly "OK;" followed by the main
                // board code.
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {

                    TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                    //pokud je true, uptaw labelu
                    if (printlabel)
                    {
                        // In this dialog button 1 means do not print and button 3 means print, the
                        // reverse of the error dialog in ShowError.
                        FormWhatDoNext frm = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        frm.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:

                                string ramecek1 = "Otestovano na: " + FormStart.kazetaNAME;
                                string ramecek2 = "PN: " + FormStart.moduleID;
                                string ramecek3 = "";
                                string uzivatel = FormStart.uzivatelJmeno;
                                string cas = DateTime.Now.ToString();
                                string znackaT = DPSmainserialnumber;
                                string oznaceniT = "DPSSN: " + DPSmainserialnumber;
                                string testedepic = "TESTED";
                                string pocetkopi = "1";
                                string tiskarna = FormStart.printerNAME;

                                PrintLabelviamng tiskzarizeni = new PrintLabelviamng();
                                tiskzarizeni.Print(ramecek1, ramecek2, ramecek3, uzivatel, cas, znackaT, oznaceniT, testedepic, pocetkopi, tiskarna);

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
                    // A failed record is shown in a message box and noted in the protocol, but
                    // does not set the error flag.
                    System.Windows.Forms.MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: " + "Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
                }
            }
        }

        /// <summary>
        /// TEST RTC
        /// </summary>
        /// <param name="node"></param>

        private void RTC(TreeNode node)
        {
            // Reference time for the minute comparison below, captured before any PLC call.
            DateTime dt = DateTime.UtcNow;
            DateTime cas = dt;
            //UTC  Time get -nejprve cte hned po pusteni
            try
            {
                // A read before connecting only logs the current PLC clock; its failure is
                // ignored.
                cas = client.GetPlcUtcRtc(plcAddr);
                Writelog("Před nahráním času UTC." + cas.ToString());
            }
            catch
            {

            }
            try
            {
                client.Connect((IConnectionParameters)new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Připojení a přihlášení k PLC se nezdařilo!");
            }
            // The PLC clock is written with the PC's UTC time, and the read-back below is compared
            // with the reference time.
            try
            {
                client.SetPlcUtcRtc(plcAddr, System.DateTime.UtcNow.ToUniversalTime());
                //UTC  Time set
                client.SetPlcUtcRtc(plcAddr, System.DateTime.UtcNow.ToUniversalTime());
                Writelog("Proběhlo zapsání času." + System.DateTime.UtcNow.ToUniversalTime().ToString());
            }
            catch
            {
                Writelog("Nastavení času se nezdařilo!");
                node.BackColor = Color.Red;
            }
            System.Threading.Thread.Sleep(1000);

            //UTC  Time get

            try
            {
                cas = client.GetPlcUtcRtc(plcAddr);
                cas = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + cas.ToString());
                Writelog("aktuální pc  čas UTC." + System.DateTime.UtcNow.ToUniversalTime().ToString());
                node.BackColor = Color.LightGreen;
                Writeprotocol("RTC", "Nastavení času", "OK");
            }
            catch
            {
                Writelog("Přečtení času se nezdařilo!");
                Writeprotocol("RTC", "Vyčtení času", "ERROR");
                node.BackColor = Color.Red;
                // A failed read-back or a minute difference other than 0 or 1 goes through
                // ShowError, which stops the remaining steps.
                this.ShowError("RTC ERROR");

            }
            //vyhodnotíme shodu
            long rozdilMinut = cas.Ticks / TimeSpan.TicksPerMinute - dt.Ticks / TimeSpan.TicksPerMinute;
            if (rozdilMinut != 0 && rozdilMinut != 1)
            {
                Writelog("Vyčtený čas neodpovídá nastavenému!");
                Writeprotocol("RTC", "Nastavení času", "ERROR");
                this.ShowError("RTC ERROR");
            }

            node.Checked = false;
        }

        /// <summary>
        /// TESTuje displej a tlačítka
        /// </summary>
        /// <param name="node"></param>
        private void TESTDisplay(TreeNode node)
        {
            // Server parameter 29 tells whether the module has a display; "bez displeje" selects
            // the LED-only check with its own picture.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=29", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Displej - parametr 29: " + datafromserver[0]);
            if (!datafromserver[0].Contains("bez displeje"))
            {
                FormWhatDoNext frmDisplayANDTlacitka = new FormWhatDoNext("Otestujte displej, tlačítka, LED: \r\n - OK ,posun sipek nahoru, dolu, doprava, doleva,X tlačítko\r\n kontrola LED viz foto\r\n- zelená svítí, oranžová bliká, 2x červená bliká rychle, cvaká relé viz LED 1", "OK", "", "NEFUNGUJE", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, @"\automat\02display.jpg");
                frmDisplayANDTlacitka.ShowDialog();
                // Result 1 passes, 3 fails through ShowError; any other result leaves the node
                // uncoloured.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        Writelog("Test Display - OK");
                        Writeprotocol("Display", "TestDisplay", "OK");
                        node.BackColor = Color.LightGreen;
                        break;
                    case 3:
                        Writelog("Test Display - ERROR");
                        Writeprotocol("Display", "TestDisplay", "ERROR");
                        node.BackColor = Color.Red;
                        this.ShowError("TestDisplay - ERROR");

                        break;
                    default:
                        break;
                }
            }
            else
            {
                FormWhatDoNext frmLEDANDTlacitka = new FormWhatDoNext("Kontrola LED viz foto\r\n- zelená svítí, oranžová bliká, 2x červená bliká rychle \r\n- cvaká relé + LED 1", "OK", "", "NEFUNGUJE", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, @"\automat\03led.jpg");
                frmLEDANDTlacitka.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        Writelog("Test Display - OK");
                        Writeprotocol("Display", "TestDisplay", "OK");
                        node.BackColor = Color.LightGreen;
                        break;
                    case 3:
                        Writelog("Test Display - ERROR");
                        Writeprotocol("Display", "TestDisplay", "ERROR");
                        node.BackColor = Color.Red;
                        this.ShowError("TestDisplay - ERROR");

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// TESTuje RS485 COM1
        /// </summary>
        /// <param name="node"></param>
        private bool testKomunikace1(TreeNode node)
        {
            //pro jistotu ostopuje plc jinak nekterych pripadech nepujde nastypnout com4
            try
            {

                // The application is stopped before the serial tests; a failure, for example when
                // it is already stopped, is ignored.
                client.StartPlcApplication(plcAddr, RunMode.Stop, false, false);
            }
            catch
            {
                //v případe, že již je stopnuto
            }
            System.Threading.Thread.Sleep(5000);

            //testuje port 1
            com1 = 0;
            // The first link is tested on the port named by the setting "par_com3" and passes only
            // with result 1, so a pattern for another channel on this port reports a wrongly wired
            // cable.
            com1 = testcom(1, findsetting.FindValueOf("par_com3"));
            string chyba = "Chyba komunikace:\r\n\n";
            switch (com1)
            {


                case 0:
                    chyba += "COM1 - netestován\r\n";
                    break;
                case 1:
                    chyba += "COM1 - OK\r\n";
                    break;
                case 2:
                    chyba += "kabel COM1 je špatně zapojen\r\n";
                    break;
                case 3:
                    chyba += "kabel COM1 je špatně zapojen\r\n";
                    break;
                case 4:
                    chyba += "kabel COM1 je špatně zapojen\r\n";
                    break;
                case 5:
                    chyba += "COM1  NEKOMUNIKUJE\r\n";
                    break;
            }
            if (com1 == 1)
            {
                Writelog("COM1 komunikuje - OK.");
                Writeprotocol("RS485", "komunikuje", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                // On failure the PLC session is dropped before ShowError stops the remaining
                // steps.
                client.Disconnect();
                Writelog(chyba);
                Writeprotocol("RS485", "message", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                this.ShowError("RS485:" + chyba);
                return false;
            }
        }

        /// <summary>
        /// testuje RS485 COM2
        /// </summary>
        /// <param name="node"></param>
        private bool testKomunikace2(TreeNode node)
        {
            com2 = 0;
            // The second link uses the port named by the setting "par_com4" and passes only with
            // result 2.
            com2 = testcom(2, findsetting.FindValueOf("par_com4"));
            string chyba = "Chyba komunikace:\r\n\n";
            switch (com2)
            {
                case 0:
                    chyba += "RS485 COM2 - netestován\r\n";
                    break;
                case 1:
                    chyba += "kabel RS485 COM2 je špatně zapojen\r\n";
                    break;
                case 2:
                    chyba += "RS485 COM2 - OK\r\n";
                    break;
                case 3:
                    chyba += "kabel RS485 COM2 je špatně zapojen\r\n";
                    break;
                case 4:
                    chyba += "kabel RS485 COM2 je špatně zapojen\r\n";
                    break;
                case 5:
                    chyba += "RS485 COM2  NEKOMUNIKUJE\r\n";
                    break;
            }
            if (com2 == 2)
            {
                Writelog("RS485 COM2 komunikuje - OK.");
                Writeprotocol("RS485", "komunikuje", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                client.Disconnect();
                Writelog(chyba);
                Writeprotocol("RS485 COM2", "message", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RS485:" + chyba);
                return false;
            }
        }

        /// <summary>
        /// pingne modul z IP 2
        /// </summary>
        /// <param name="IP2"></param>
        /// <returns></returns>
        private int PingPLC(string IP2)
        {
            Ping pingPLC = new Ping();

            // Up to 20 pings, each followed by a 1-second wait; the first success returns 1,
            // otherwise the loop ends and 0 is returned.
            for (int i = 0; i < 20; i++)
            {
                PingReply reply = pingPLC.Send(IP2);
                Writelog("Ping " + i.ToString() + "x");
                System.Threading.Thread.Sleep(1000);
                if (reply.Status == IPStatus.Success)
                {
                    Writelog("Ping Success");
                    return 1;
                }
                else if (i == 39)
                {

                    Writelog("Neproběhl ping na PLC");
                    ShowError("Neproběhl ping na PLC");
                    return 0;
                }

            }
            return 0;
        }

        /// <summary>
        /// Cte 2 ETH
        /// </summary>
        /// <param name="node"></param>
        private void TESTETH2(TreeNode node)
        {
            // The module is power-cycled with the address cache cleared, and the ping retries give
            // it time to boot before TESTETH2 decides.
            RIGOL_DB832A.CH1_Set_OFF();
            System.Threading.Thread.Sleep(3000);
            CleanARPTable();
            RIGOL_DB832A.CH1_Set_ON();
            //pingne plc IP2 240
            if (PingPLC(IP2) == 1)
            {
                Writelog("ETH2 - OK");
                Writelog("AC power - OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("ETH2 - ERROR");
                node.BackColor = Color.Red;
                // A failed ping is reported as a fault of either the second port or the power
                // input.
                ShowError("ETH2 OR AC POWER - ERROR");
            }
            node.Checked = false;
        }

        /// <summary>
        /// Vyčistí ARp tabulku
        /// </summary>
        /// <returns></returns>
        private bool CleanARPTable()
        {
            Writelog("Čištění ARP tabulky");
            // Starts arp -d in a hidden cmd.exe window without waiting for it to finish, and
            // always returns true.
            Process p = new Process();
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.FileName = "cmd.exe";
            psi.Arguments = "/C arp -d";
            p.StartInfo = psi;
            p.Start();
            return true;
        }
    }
}
