/*
 * Runs an operator-driven test loop for boards powered from a RIGOL DP832A supply over LAN and
 * watched through a serial console. Start connects the supply, then for each board reads a serial
 * number through a QR dialog and calls Test. Test checks on the server that the board suits the
 * product, then runs each step whose tree node is still checked: current draw, Ethernet via DHCP
 * on the console, and booting to the kernel. It then registers the board when no error occurred.
 * Steps share the error flag, the static results flag and the console buffer: the first ShowError
 * unchecks every node so later steps are skipped, and a console timeout sets results to 0 so later
 * console reads and writes do nothing. EndTest uploads the protocol, log and console text, powers
 * the board off and shows the verdict before the operator chooses how to continue.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using scpioverlan;

namespace AutoTester3
{
    public partial class FormR15_EM : Form
    {
        public FormR15_EM()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Static, so one port instance is shared through FormR15_EM.KonzolePort; Spustkonzoli
        /// configures and opens it, and EndTest closes it after every board.
        /// </summary>
        public static SerialPort KonzolePort = new SerialPort();    // Vytvoreni instance sdileneho datoveho portu pro konzoli
        /// <summary>
        /// Gate for console I/O: Readto sets it to 0 on a timeout, after which Readto returns an
        /// empty string at once and WriteToConsole sends nothing, until Test resets it to 1 for the
        /// next board.
        /// </summary>
        public static int results = 1; // výsledek 0 pokud nastala chyba
        /// <summary>
        /// Connected once in StartTestRigol; every step drives output channel 1 with SCPI strings
        /// sent through writeLine.
        /// </summary>
        LANSCPI RIGOLDP832A = new LANSCPI(); // knihovna pro ovládání s LAN zdroje od výrobce RIGOUL - DP832A     

        // Initialize all of our objects used in the program
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Console text received after the last matched string; Readto starts its next search from
        /// it, so output that arrived together with one prompt can satisfy the next wait.
        /// </summary>
        private string buffer = "";
        private string DPSmainserialnumber;
        private string DPSID;
        private string FWID;
        /// <summary>
        /// Set by ShowError and cleared at the start of each board; it decides whether Evidence
        /// registers the board, which verdict EndTest shows and whether ShowError prompts again.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Lines of the last server reply in FindFWs or Evidence; Vhodnadeska declares its own
        /// local of the same name.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// Whether Evidence offers the pass-label dialog; once the operator declines, it stays
        /// false for the rest of this form's life, and only the print choice keeps it true.
        /// </summary>
        bool printlabel = true;
        /// <summary>
        /// ASCII 0x03 is the character the Ctrl+C key combination produces; TestETH writes it to
        /// the console right after the autoboot prompt.
        /// </summary>
        private char ctrl_char = (char)0x03;        // Control + C

        private delegate void BarCodeEnd();

        /// <summary>
        /// Start runs the whole board loop inside the Load handler, so this handler returns only
        /// after the operator leaves the loop or the form is closed.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();
            return;
        }

        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Start Nastaveni formu
        /// </summary>
        private void Start()
        {
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null; treeView1.Refresh();
            BtInfo.Visible = false;
            Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, Name);
            // Without a responding supply nothing can be powered, so the form closes before any
            // board is asked for.
            if (!StartTestRigol()) { Close(); return; }

            ////////////////////////
            bool runtest = true;
            while (runtest)
            {
                treeView1.SelectedNode = null;
                error = false;
                tBkonzole.Text = "";
                // Every step unchecks its node, so each board starts with all steps checked again.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                // Cleared before the dialog so a dialog closed without a scan leaves null, which
                // the check below rejects instead of reusing the previous board's code.
                FormStart.qrcode = null;
                using (FormQRCode fqr = new FormQRCode("Vlož DPS a načti QR"))
                {
                    fqr.ShowDialog();
                }
                DPSmainserialnumber = FormStart.qrcode;
                // For example '000123' passes, while a null or empty scan, '000000' or '12A4' is
                // only logged and no test runs for it.
                if (string.IsNullOrEmpty(DPSmainserialnumber)|| DPSmainserialnumber == "000000"|| !DPSmainserialnumber.All(char.IsDigit))      // Kontrola zda QR obsahují nějaké znaky a nejedná se o implicitní QR kod
                {
                    Writelog("Chybně načtena základní deska: " + DPSmainserialnumber);
                }
                else
                {
                    // PadLeft affects only this protocol text, e.g. '123' is shown as '000123';
                    // the stored serial stays as scanned.
                    Writeprotocol("AUT", "Set mainboard serial code: " + DPSmainserialnumber.PadLeft(6, '0'), "OK");
                    Writelog("Načtena základní deska: " + DPSmainserialnumber);
                    /////////////// Samotný test
                    Test();
                }
                /////////////////////
                // Jednoduchý doptávač pro opakování testu.
                using (FormWhatDoNext fwn = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, ""))
                {
                    fwn.ShowDialog();
                }
                // FormWhatDoNext reports the choice through FormStart.returnvalue: 1 tests another
                // board, 2 and 3 set FormStart.work and close the form, 4 clears the work and
                // leaves the loop with the form open, and anything else just leaves the loop.
                switch (FormStart.returnvalue)
                {
                    case 1: runtest = true; break;  // Opakovat test
                    case 2: FormStart.work = "mechanical"; Close(); return; // Jít na mechanickou kontrolu
                    case 3: FormStart.work = ""; Close(); return;   // Ukončit testování
                    case 4: FormStart.work = ""; runtest = false; break;    // Ukončit testování bez zavření formu a provedení poslední akce po testu
                    default: runtest = false; break;
                }
            }////////////////////
        }


        /// <summary>
        /// Samotý algoritmus testu
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);         // Přičtení počítadla kazety
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);         // Vytvoření protokolu a záznamu o testu, pokud se tak ještě nestalo

            treeView1.SelectedNode = null;
            // Error, results and buffer are reset per board so a timeout or leftover console text
            // from the previous board cannot affect this one.
            error = false;  // Reset chyby na false
            results = 1;    // Reset metody čekání na string do 1 
            buffer = "";    // Vymazané vyrovnávací pamětí
            CleanARPTable();        // Vyčistění ARP tabulky
            // An unsuitable or already used board goes through ShowError, which sets error, so
            // EndTest still uploads the records and shows ERROR.
            if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber))      // Kontrola vhodnosti DPS k vyrobku
            {
                ShowError("Načtena nevhodná procesorová deska sn: " + DPSmainserialnumber);
            }
            else
            {
                /////////////////////////////
                /// Minimální proudový odběr
                if (treeView1.Nodes[0].Checked)         // Uzel Min power test
                {
                    // 24 V supply; the measured current must lie strictly between 0.045 A and 0.1
                    // A. PowerTest leaves channel 1 on when the reading passes.
                    PowerTest(treeView1.Nodes[0], 24, 0.045, 0.1);
                    Application.DoEvents();
                }
                ///////////////////////////////
                /// Test ETH
                if (treeView1.Nodes[1].Checked)         // Uzel Test ETH 
                {
                    // Firmware is released and looked up first, then the supply is switched off,
                    // so TestETH powers the board up from off while the console port is open
                    // before power returns.
                    ReleaseFW(DPSmainserialnumber);             // Uvolnit FW k DPS
                    FindFWs(FormStart.moduleID);                // najdi FW k DPS
                    RIGOLDP832A.writeLine(":OUTP CH1,OFF");     // Vypni napájení
                    if (Spustkonzoli() == 1)                // Spustit konzoli; bez otevřené konzole se test ETH neprovede
                        TestETH(treeView1.Nodes[1]);    //Test ETH
                    Application.DoEvents();
                }
                //////////////////////////////////
                /// Boot z SD
                if (treeView1.Nodes[2].Checked)         // Uzel Boot from SD 
                {
                    // When TestETH ran it has switched the output off, so this step starts from an
                    // unpowered board and watches the same console.
                    BootFromSD(treeView1.Nodes[2]);
                    Application.DoEvents();
                }
                /////////////////////////////
                Evidence(FormStart.moduleID);
                Application.DoEvents();
            }
            /////////////////////
            EndTest();
            Application.DoEvents();
            return;
        }

        /////////////////METODA TESTOVANI/////////////////////

        /// <summary>
        /// Naleznuti FW k zadanemu DPS
        /// </summary>
        /// <param name="moduleid"></param>
        /// <returns></returns>   
        private bool FindFWs(string moduleid)       // Naplneni globalni prommenne FW nalezenymi FW, pokud neni nalezeno nic, vraci false.
        {
            // The reply is split into lines; the first line is blanked so only the following
            // non-empty lines fill FormStart.FW.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // A reply without any line break gives a single entry and is treated as no firmware
            // found.
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = ""; int i = 0;
                // Rows are sized for every line after the first, which covers a trailing empty
                // line: 'header\nA\nB\n' splits into four entries and gives three rows, of which
                // two are filled.
                FormStart.FW = new string[datafromserver.Length - 1, 4]; // -1 pro ignorovani posledni radky. Položka 4
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(new[] { ';' });
                        // Row columns are item, firmware name, file path with '/' turned into '\',
                        // and version; a line with fewer than five ';'-separated fields throws
                        // IndexOutOfRangeException, which is not caught here.
                        FormStart.FW[i, 0] = rozdelenaradka[4];//    4 - Položka
                        FormStart.FW[i, 1] = rozdelenaradka[3];//jmeno FW
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");  // Název souboru
                        FormStart.FW[i, 3] = rozdelenaradka[0];//verze FW
                        // FWID ends with the version of the last non-empty line; Evidence sends it
                        // when registering the board.
                        FWID = rozdelenaradka[0];
                        Writelog("Nalezený FW ID #" + i + ": " + FWID);
                        i++;
                    }
                }
            }
            else
            {
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uvolní FW k naprogramování na zdaný DPS
        /// </summary>
        /// <param name="PCBSN"></param>
        private void ReleaseFW(string PCBSN)
        {
            string[] uvolnenifw = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + PCBSN + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Release FW on PCB ?");
            // Only the first reply line is checked, and any occurrence of 'OK' in it counts as
            // success; otherwise ShowError marks the board failed.
            if (uvolnenifw[0].Contains("OK"))
            {
                Writelog("All FWs were released.");
            }
            else
            {
                ShowError("All FWs were not released!");
            }
        }

        /// <summary>
        /// Připojení a nastavení zdroje RIGOL DP832A
        /// </summary>
        /// <returns></returns>
        private bool StartTestRigol()
        {
            try
            {
                Writelog("Připojení zdroje.");
                // The supply address comes from the RigolDP832AIP setting, with 5555 as the socket
                // port.
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
                Thread.Sleep(100);
                Writelog("Identifikace zdroje.");
                // *IDN? is the standard SCPI identification query; a reply without the maker and
                // model string is treated the same as no supply.
                RIGOLDP832A.writeLine("*IDN?");
                if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    // Kanál 1 - nastavení a vypnutí
                    RIGOLDP832A.writeLine(":INST CH1");
                    Thread.Sleep(100);
                    // Both channels end at 0 V with a 1 A limit and output off, so no board is
                    // powered until a step sets the voltage; 100 ms pauses space out the commands.
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 0");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                    // Kanál 2 - nastavení a vypnutí
                    RIGOLDP832A.writeLine(":INST CH2");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 0");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                    return true;
                }
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
                return false;
            }
            catch (Exception ex)
            {
                // Any connection or read failure is reported the same way as a wrong identity, and
                // Start then closes the form.
                Writelog("Power source RigolDP832 not connected! " + ex.ToString());
                MessageBox.Show("Power source RigolDP832 not connected!\r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns 1 when the port ends up open and 0 when opening it for the first time failed; an
        /// already open port is closed and reopened with the same settings.
        /// </summary>
        private int Spustkonzoli()  // spusteni konzolového portu
        {
            if (!KonzolePort.IsOpen == true)  // kontrola jestli je otevrena konzolovy port
            {
                try
                {   // zkus spustit konzoulovy port
                    // Port name comes from the ConsoleCOM setting; 115200 baud, 8 data bits, no
                    // parity, one stop bit.
                    KonzolePort.PortName = findsetting.FindValueOf("ConsoleCOM");
                    KonzolePort.BaudRate = 115200;
                    KonzolePort.DataBits = 8;
                    KonzolePort.Parity = Parity.None;
                    KonzolePort.StopBits = StopBits.One;
                    KonzolePort.WriteBufferSize = 30000;
                    KonzolePort.ReadBufferSize = 50000;
                    KonzolePort.Open();
                    KonzolePort.ReadTimeout = 1000;  // cas po kterym se prestane cekat na konzoli, default 500
                    // Reading and discarding drops anything buffered before the test, so the first
                    // Readto sees only output that arrives afterwards.
                    KonzolePort.ReadExisting();
                    KonzolePort.DiscardOutBuffer(); // vycistit buffer portu
                    KonzolePort.DiscardInBuffer(); // vycistit buffer portu
                    Writelog("Spustena konzole");
                    return 1;
                }
                catch (Exception konz)
                {   // pokud nastane chyba, zobraz chybu
                    Writelog("Nepodarilo se spustit " + findsetting.FindValueOf("ConsoleCOM") + " pro konzoli");
                    ShowError("Nepodarilo se spustit com pro konzoli\r\n" + konz.ToString());
                    return 0;
                }
            }
            // This branch has no try/catch, so a failure to reopen throws to the caller instead of
            // returning 0.
            Writelog("Znovu otevření konzole.");
            KonzolePort.Close();
            KonzolePort.PortName = findsetting.FindValueOf("ConsoleCOM");
            KonzolePort.BaudRate = 115200;
            KonzolePort.DataBits = 8;
            KonzolePort.Parity = Parity.None;
            KonzolePort.StopBits = StopBits.One;
            KonzolePort.WriteBufferSize = 30000;
            KonzolePort.ReadBufferSize = 50000;
            KonzolePort.Open();
            KonzolePort.ReadTimeout = 1000;  // cas po kterym se prestane cekat na konzoli, default 500
            KonzolePort.ReadExisting();
            KonzolePort.DiscardOutBuffer(); // vycistit buffer portu
            KonzolePort.DiscardInBuffer(); // vycistit buffer portu
            return 1;
        }

        /// <summary>
        /// Dhcp test na konzoli
        /// </summary>
        /// <returns></returns>
        private void TestETH(TreeNode node)
        {
            Writelog("Zapnutí napájení");
            RIGOLDP832A.writeLine(":OUTP CH1,ON");  // zapnuti napajeni
            // Waits up to 10 s for the autoboot prompt after power-on; a timeout sets results to
            // 0, after which the writes and waits below do nothing and the final check fails.
            Readto(KonzolePort, "Hit any key to stop autoboot", 10);
            Thread.Sleep(100);
            WriteToConsole(KonzolePort, ctrl_char.ToString()); // Control + C, escace uboot boot sekvence
            Thread.Sleep(100);
            WriteToConsole(KonzolePort, ctrl_char.ToString()); // Control + C, escace uboot boot sekvence
            Thread.Sleep(100);
            // This wait searches the text left after the autoboot prompt plus new output for
            // 'INTERRUPT', for up to 10 s.
            Readto(KonzolePort, "INTERRUPT", 10);
            Thread.Sleep(100);
            WriteToConsole(KonzolePort, "dhcp\r\n");
            // Passes when the console shows a DHCP lease in 192.168.x.x within 45 s; Readto
            // returns a non-empty string only on a match.
            if (Readto(KonzolePort, "DHCP client bound to address 192.168.", 45) != "")
            {
                node.BackColor = Color.LightGreen;
                Writelog("Test ETH - OK");
                Writeprotocol("ETH", "Test ETH", "OK");
            }
            else
            {
                node.BackColor = Color.Red;
                ShowError("Test ETH - ERROR!");
            }
            node.Checked = false;           // odebrani znaceni node, jiz nebude dale kontrolovano v dalším testu
            RIGOLDP832A.writeLine(":OUTP CH1,OFF"); //vypnuti napajeni
        }

        /// <summary>
        /// Najetí SD
        /// </summary>
        /// <returns></returns>
        private void BootFromSD(TreeNode node)
        {
            Writelog("Restart modulu...");
            // Gives a 3 s gap before channel 1 is switched on; when TestETH ran, the output is off
            // during this gap.
            Thread.Sleep(3000);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");  // zapnuti napajeni
            // Waits up to 30 s for 'Starting kernel'; nothing is written to the console here, and
            // the search also covers text left in buffer after the last match.
            if (Readto(KonzolePort, "Starting kernel", 30) != "")
            {
                node.BackColor = Color.LightGreen;
                Writelog("Test Boot from SD - OK");
                Writeprotocol("ETH", "Boot from SD", "OK");
            }
            else
            {
                node.BackColor = Color.Red;
                ShowError("Test Boot from SD - ERROR!");
            }
            node.Checked = false;           // odebrani znaceni node, jiz nebude dale kontrolovano v dalším testu
        }
        /// <summary>
        /// Test Proudu
        /// </summary>
        /// <param name="node"></param>
        private void PowerTest(TreeNode node, double voltage, double mincurrentlimit, double maxcurrentlimit)
        {
            // pokus counts attempts: an exception during an attempt repeats the whole sequence
            // once, and a second failure is recorded as SET ERROR.
            int pokus = 0; double current = 0; double setvoltage = 0;
            setvoltage = voltage;//24Volt pro MK
            while (true)
            {
                try
                {

                    pokus++;
                    RIGOLDP832A.writeLine(":INST CH1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT " + setvoltage);
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH1,ON");  // zapnuti napajeni
                    // 5 s settling time after power-on before the current is measured.
                    Thread.Sleep(5000);
                    RIGOLDP832A.writeLine(":MEAS:CURR? CH1");
                    current = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
                    // Display text is the value padded with '0' and cut to five characters; with a
                    // comma culture 0.1 becomes '0,100' and 0.0523 becomes '0,052'.
                    string curr = current.ToString().PadRight(5, '0').Substring(0, 5);
                    // Both limits are exclusive: with the 0.045 and 0.1 limits from Test, exactly
                    // 0.1 A fails.
                    if (current > mincurrentlimit && current < maxcurrentlimit)
                    {
                        Writelog("Measuring current (" + voltage + "V DC):  " + curr + " A");
                        Writeprotocol("CURR", "Measuring current (" + voltage + "V DC): " + curr + " A", "OK");
                        node.BackColor = Color.LightGreen; node.Checked = false;
                    }
                    else
                    {
                        Writelog("Measuring current (" + voltage + "V DC):  " + curr + " A");
                        Writeprotocol("CURR", "Measuring current (" + voltage + "V DC): " + curr + " A", "ERROR");
                        ShowError("Measuring current (" + voltage + "V DC): " + curr + " A");
                        node.BackColor = Color.Red; node.Checked = false;
                    }
                    // One measured result, pass or fail, ends the loop; only exceptions loop
                    // again.
                    break;

                }
                catch
                {
                    if (pokus < 2)
                    { continue; }
                    Writelog("Measuring current (" + voltage + "V DC): SET ERROR");
                    Writeprotocol("CURR", "Measuring current (" + voltage + "V DC): SET ERROR", "ERROR");
                    ShowError("Measuring current (" + voltage + "V DC): SET ERROR");
                    node.BackColor = Color.Red; node.Checked = false;
                    break;
                }
            }
        }



        /// <summary>
        /// Zapis protokolu a logu do databaze
        /// </summary>
        private bool EndTest()
        {
            try
            {
                // Three uploads for the scanned serial, each tagged with the error flag: protocol,
                // log and console text.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "console", tBkonzole.Text, error);
                // Vypnutí zdroje
                Writelog("Vypnutí zdroje");
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");     // odpojeni napajeni                    
                Writelog("Ukončení konzole");
                // Closing the port here means Spustkonzoli opens it fresh for the next board.
                KonzolePort.Close();
                if (error == false)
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
                    // Error is already true here, so ShowError only switches the supply off again
                    // and skips its dialog; the log is then emailed.
                    ShowError("Chyba testu");
                    email.SEND(Name, TbLog.Text);
                }

            }
            catch (InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // InvalidCastException and any other exception only show a message; the method returns
            // true in every path.
            return true;
        }


        /// <summary>
        /// Zapsaní do protokolu
        /// </summary>
        /// <param name="fce"></param>
        /// <param name="message"></param>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            // Builds 'FCE: Message' with the message's first letter upper-cased; an empty message
            // throws on message[0].
            string inserttext = fce.ToUpper() + ": " + char.ToUpper(message[0]) + message.Substring(1);
            // Pads with spaces to 70 characters so status columns line up: 'AUT: Module
            // registrated' is 23 characters and gets 47 spaces, while longer text gets none
            // because the loop does not run for a negative count.
            int addlength = 70 - inserttext.Length;
            string finaltext = inserttext;
            for (int i = 0; i < addlength; i++)
            {
                finaltext += " ";

            }
            // Line format is the local timestamp, the padded text, then the status between bars,
            // e.g. '...|OK|'.
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + finaltext + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Zaeviduje do databaze
        /// </summary>
        private void Evidence(string idvyrobku)         // fce pro zaevidovani do databaze
        {
            if (error == false)
            {
                // id_adresace is sent empty; the fixture comes from the Kazeta setting and the
                // firmware from FWID set in FindFWs.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Success is exactly 'OK;' followed by the same serial on the first reply line;
                // anything else is shown and written to the protocol as a failed assignment.
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    Writeprotocol("AUT", "Module registrated", "OK");
                    if (printlabel)
                    {
                        // Pokud proběhne test v pořádku, možnost vytisknout označovací štítek
                        using (FormWhatDoNext form = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, ""))
                        {
                            form.ShowDialog();
                        }
                        // Case 1 stops offering labels for later boards, case 3 prints one pass
                        // label and keeps offering, and any other value also stops offering.
                        switch (FormStart.returnvalue)
                        {
                            case 1: printlabel = false; break;
                            case 3:
                                // Tisk štítku
                                string status = "Otestováno";
                                string values = "PN:" + FormStart.moduleID;
                                string partnote = "DPS SN:" + DPSmainserialnumber;
                                string jmeno = FormStart.uzivatelJmeno;
                                string datum = DateTime.Now.ToString();
                                string test1 = DPSmainserialnumber.ToUpper(); //QR Kod nebo Barcode (0 pokud jsou prazdné)
                                string test2 = DPSmainserialnumber.ToUpper(); //Text pod štítkem S/N
                                string test3 = "Tested";                            // Text pravý horní roh
                                string copies = "1";                                  //Počet italených kopií
                                string printer = FormStart.printerNAME;         // Název tiskárny

                                PrintLabelviamng printing = new PrintLabelviamng();
                                printing.Print(status, values, partnote, jmeno, datum, test1, test2, test3, copies, printer);
                                printlabel = true;
                                break;
                            default: printlabel = false; break;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(DateTime.Now + " AUT: Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0] + "\r\n");
                }
            }
        }

        /// <summary>
        /// Vypiš chybu
        /// </summary>
        /// <param name="Chyba"></param>
        private void ShowError(string Chyba)
        {
            ///////////////
            Writelog("Vypnutí napájení");
            // Power is cut on every call, including a repeat error on the same board.
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");     // odpojeni napajeni
            /////////////
            if (error == false)             // Pokud chyba nebyla již předtím, vypíše zprávu a tiskne popisek
            {
                // Yes prints an ERROR label whose part note carries the serial and the message.
                DialogResult result = MessageBox.Show(Chyba + "\r\nVytisknout označovací štítek?", "Chyba", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // The message is padded to 91 characters only when a label is printed, so the
                    // protocol line below gets the padded text in that case.
                    Chyba = Chyba.PadRight(91, ' ');
                    string status = "ERROR";
                    string values = "na fixture PN: " + FormStart.moduleID;
                    string partnote = "DPS SN: " + DPSmainserialnumber + " " + Chyba;
                    string jmeno = FormStart.uzivatelJmeno;
                    string datum = DateTime.Now.ToString();
                    string test1 = "ERROR"; //QR Kod nebo Barcode (0 pokud jsou prazdné)
                    string test2 = "ERROR"; //Text pod štítkem S/N
                    string test3 = "ERROR";         // Text pravý horní roh
                    string copies = "1";                //Počet italených kopií
                    string printer = FormStart.printerNAME;        // Název tiskárny
                    PrintLabelviamng printing = new PrintLabelviamng();
                    printing.Print(status, values, partnote, jmeno, datum, test1, test2, test3, copies, printer);
                }
                Writeprotocol("AUT", "ERROR - " + Chyba, "ERROR");
                // Unchecking every node makes Test skip all remaining steps for this board; Start
                // checks them all again for the next board.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;           // odebrani znaceni node, jiz nebude dale kontrolovano v dalším testu
                }
            }
            //////////////
            error = true;
        }

        /// <summary>
        /// vyckává až bude na konzoli dostupný zadaný string
        /// </summary>
        /// <param name="port"></param>
        /// <param name="text"></param>
        private string Readto(SerialPort port, string text, int maxreadtime)
        {
            // After an earlier timeout on this board, returns an empty string at once.
            if (results != 0)
            {
                bool result = true;             //0 = Nenašel 1 = najde
                string inputstring = "";
                string readstr = "";
                inputstring = buffer;
                // Polls every 500 ms, so maxreadtime seconds allow maxreadtime*2 polls: for 10 s,
                // repeat is 20 and the 21st poll gives up after about 10 s of sleeping.
                int repeat = maxreadtime * 2;
                int timeout = 0;
                Writelog("Cekani na konzoli: '" + text + "' (max " + maxreadtime + "s)");
                do
                {
                    readstr = port.ReadExisting();
                    // Every chunk is echoed to the console box, whose text EndTest uploads.
                    if (readstr != "") { tBkonzole.AppendText(readstr + "\r\n"); }
                    timeout++;
                    if (timeout > repeat)
                    {
                        Writelog("Nenalezen text(vypršel čas hledáni):" + text);
                        // On timeout results becomes 0, which disables later console reads and
                        // writes for this board, and ShowError records the failure.
                        results = 0; result = false;
                        ShowError("Nenalezen text(vypršel čas hledáni):" + text);
                        break;
                    }
                    if (readstr.Length > 0)
                    {
                        inputstring += readstr;
                    }

                    // DoEvents keeps the window responsive while this loop blocks the UI thread.
                    Application.DoEvents();
                    Thread.Sleep(500);
                }
                while (inputstring.IndexOf(text, 0) < 0);
                if (result)
                {
                    Writelog("Nalezen text: \"" + text + "\"");
                    // Keeps only the text after the first occurrence of the target for the next
                    // search, e.g. input 'abcXYZdef' with target 'XYZ' leaves 'def'.
                    buffer = inputstring.Substring(inputstring.IndexOf(text, 0) + text.Length, inputstring.Length - inputstring.IndexOf(text, 0) - text.Length);
                    // The returned text is never empty on success, which is what callers test
                    // against an empty string.
                    results = 1; return "Nalezen text: " + inputstring;
                }
                else { return ""; }
            }
            else
            { return ""; }
        }

        /// <summary>
        /// Vyckává až bude na konzoli dostupný zadaný string + vypnutí error logu 
        /// </summary>
        /// <param name="port"></param>
        /// <param name="text"></param>
        /// <param name="showerror"></param>
        /// <returns></returns>
        private string Readto(SerialPort port, string text, int maxreadtime, bool showerror)
        {
            // Same as the three-argument Readto, except that a timeout calls ShowError only when
            // showerror is true; results still becomes 0, so later console reads and writes are
            // skipped even when no error is recorded.
            if (results != 0)
            {
                bool result = true;             //0 = Nenašel 1 = najde
                string inputstring = "";
                string readstr = "";
                inputstring = buffer;
                int repeat = maxreadtime * 2;
                int timeout = 0;
                Writelog("Cekani na konzoli: '" + text + "' (max " + maxreadtime + "s)");
                do
                {
                    readstr = port.ReadExisting();
                    if (readstr != "") { tBkonzole.AppendText(readstr + "\r\n"); }
                    timeout++;
                    if (timeout > repeat)
                    {
                        Writelog("Nenalezen text(vypršel čas hledáni):" + text);
                        results = 0; result = false;
                        if (showerror){ ShowError("Nenalezen text(vypršel čas hledáni):" + text); }
                        break;
                    }
                    if (readstr.Length > 0)
                    {
                        inputstring += readstr;
                    }

                    Application.DoEvents();
                    Thread.Sleep(500);
                }
                while (inputstring.IndexOf(text, 0) < 0);
                if (result)
                {
                    Writelog("Nalezen text: \"" + text + "\"");
                    buffer = inputstring.Substring(inputstring.IndexOf(text, 0) + text.Length, inputstring.Length - inputstring.IndexOf(text, 0) - text.Length);
                    results = 1; return "Nalezen text: " + inputstring;
                }
                else { return ""; }
            }
            else
            { return ""; }
        }

        /// <summary>
        /// zapise text do konzole
        /// </summary>
        /// <param name="port"></param>
        /// <param name="text"></param>
        private void WriteToConsole(SerialPort port, string text)
        {
            // A short pause precedes each write; nothing is sent once results is 0.
            Thread.Sleep(100);
            if (results != 0)
            {
                // Text is sent as given, including CR and LF; the cleanup below changes only the
                // logged copy.
                port.Write(text);
                // The log copy turns LF into a space and drops CR, so the dhcp command ending in
                // CR LF is logged as 'dhcp '; each Replace removes every occurrence, so the loop
                // ends after one pass.
                while (text.IndexOf("\n", 0) > (-1) || text.IndexOf("\r", 0) > (-1))
                {
                    if (text.IndexOf("\n", 0) > (-1))
                    {
                        text = text.Replace("\n", " ");
                    }
                    if (text.IndexOf("\r", 0) > (-1))
                    {
                        text = text.Replace("\r", "");
                    }
                }
                string message = "Zapis do konzole: \"" + text + "\"";
                Writelog(message);
                Refresh();
            }
        }

        /// <summary>
        /// Otevření obrázků v separátním programu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenPictures(object sender, EventArgs e)
        {
            // Any sender other than a PictureBox is ignored; the image file is opened with the
            // program the system associates with it.
            var picture = sender as PictureBox;
            if (picture != null)
            {
                System.Diagnostics.Process.Start(picture.ImageLocation);
            }
        }

        /// <summary>
        /// do/plni log vypis
        /// </summary>
        /// <param name="message"></param>
        private void Writelog(string message)
        {
            // Each entry is the local timestamp, ': ' and the message; Refresh and DoEvents
            // repaint the log while long blocking steps run on the UI thread.
            TbLog.Refresh();
            string logtext = DateTime.Now.ToString();
            logtext += ": ";
            logtext += message;
            TbLog.AppendText(logtext + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Zkontroluj vhodnost DPS k výrobku
        /// </summary>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        private bool Vhodnadeska(string idvyrobku, string SerialNumber)
        {
            bool jevhodna = false;
            try
            {
                // NACIST ID komponent pro tento výrobek
                string[] datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver[0] = "";
                string[] firmwares = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                firmwares[0] = "";
                string DPS = SerialNumber.PadLeft(5, '0');
                // Načíst informace o desce
                string[] deskainfo = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber.PadLeft(5, '0'), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                deskainfo[0] = "";
                foreach (string nazev in datafromserver)
                {
                    if (nazev != "")
                    {
                        // Suitable when the first field of any component line equals field 1 of
                        // the board info, e.g. component line '57;...' matches board info
                        // 'x;57;...'.
                        if (nazev.Split(';')[0] == deskainfo[1].Split(';')[1])
                        {
                            DPSID = deskainfo[1].Split(';')[1];
                            Writelog("DPS: " + SerialNumber + " je vhodná pro tento výrobek.ID DPS je " + DPSID);
                            jevhodna = true;
                        }
                    }
                }
                if (jevhodna == false)           // pokud deska neni vhodna, vratim chybu
                {
                    Writelog("DPS: " + SerialNumber + " neni vhodná pro tento výrobek.");
                    return false;
                }
                try
                {
                    // A non-empty field 6 rejects the board even though it suits the product.
                    if (deskainfo[1].Split(';')[6] == "")          // pokud deska neni pouzita ve finalnim vyrobku, je v poradku
                    {
                        Writelog("DPS: " + SerialNumber + " není použita ve finálním výrobku.");
                    }
                    else
                    {
                        Writelog("DPS: " + SerialNumber + " je použita ve finálním výrobku (sn: " + deskainfo[1].Split(';')[6] + ").");
                        MessageBox.Show("DPS: " + SerialNumber + " je použita ve finálním výrobku (sn: " + deskainfo[1].Split(';')[6] + ").");
                        return false;
                    }
                }
                catch
                {
                    // Board info with fewer than seven fields ends here and counts as unsuitable.
                    MessageBox.Show("DPS: " +SerialNumber+"má špatný formát informace. "+deskainfo[1]);
                    return false;
                }
            }
            catch
            {
                // Any other failure, such as a board-info reply with a single line, is logged and
                // treated as unsuitable.
                Writelog("DPS: " + SerialNumber + " Chyba při zjišťování vhodnosti desky.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Vyčistí ARP tabulku (tabulku pro síťové zařízení které jsou na síti)
        /// </summary>
        /// <returns></returns>
        private bool CleanARPTable()
        {
            Writelog("Čištění ARP tabulky");
            var process = new System.Diagnostics.Process();
            var startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            startInfo.FileName = "cmd.exe";
            // Runs 'arp -d' through cmd /C in a hidden window.
            startInfo.Arguments = "/C arp -d";
            process.StartInfo = startInfo;
            // The process is started but neither awaited nor checked, so the method always returns
            // true and Test continues at once.
            process.Start();
            return true;
        }
    }
}
