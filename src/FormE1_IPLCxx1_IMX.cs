/*
 * Runs an interactive production test of one iPLC module. Start runs from the Load handler, scans
 * the board serial numbers, and then Test runs the checked tree steps in a fixed index order
 * before asking whether to test another unit, which loops back through a goto. The steps drive a
 * LAN bench supply, query a production web server, and talk to the module over FTP, telnet and PC
 * serial ports. All steps share the error flag, the node check states, the scanned serials, mac
 * and moduleip. Because of that the order of calls matters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using MinimalisticTelnet;

namespace AutoTester3
{
    /// <summary>
    /// Everything runs synchronously on the UI thread, starting from the Load event. The DoEvents
    /// calls in the logging helpers are what let the text boxes repaint between the long blocking
    /// waits.
    /// </summary>
    public class FormE1_IPLCxx1_IMX : Form
    {
        #region --------------  Enums, structures, constructor  --------------

        /// <summary>
        /// OpenTelnet replaces this with a new connection on every call, so Writetelnet and
        /// Readtelnet always use the most recent login.
        /// </summary>
        private TelnetConnection telnet;
        /// <summary>
        /// Failure flag for the current unit. Test clears it, and both ShowError variants and all
        /// three FTP helpers set it. FTPGetFileList and FTPUploadfile also reset it to false, which
        /// is why several steps save it first and OR it back at the end. ShowError(string) shows
        /// its dialog only while this is false.
        /// </summary>
        private bool error = false;

        /// <summary>
        /// Filled from product parameter 29. It decides whether a third board is scanned, checked
        /// for duplicates and suitability, and sent the protocol and log.
        /// </summary>
        private bool LCD_displej;
        /// <summary>
        /// Serials are kept as scanned, without padding. The main board serial goes on error
        /// labels, and the processor board serial is used to look up or assign the MAC.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSplcserialnumber;
        private string DPSledserialnumber;

        private System.Windows.Forms.TextBox TbLog;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.TextBox TbProtocol;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Button BtInfo;

        /// <summary>
        /// FindValueOf reads settings by key, and SERVER.SEND takes a script path with a query
        /// string and returns text that the callers split into lines.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Scratch array reused by most server queries. Each caller reads it right after its own
        /// SEND, so its content is only meaningful until the next query overwrites it.
        /// </summary>
        string[] datafromserver;

        /// <summary>
        /// SCPI client for the bench supply. Channel 1 feeds the module, so switching CH1 on and
        /// off is how the module is powered and restarted.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();

        /// <summary>
        /// Reused by testcom for every COM check, which first closes it in case an earlier check
        /// left it open.
        /// </summary>
        SerialPort test = new SerialPort();

        /// <summary>
        /// Used to build the FTP URIs and the telnet target. It stays empty until SetmoduleIP
        /// succeeds, and FinalTest reloads it from the iPLCIP setting.
        /// </summary>
        string moduleip = "";
        /// <summary>
        /// Last power reading. It is kept across units, so the catch branch of MinPowerTest reports
        /// whatever value was read before.
        /// </summary>
        double minpower = 0;
        /// <summary>
        /// Set only in Test by zjistiMac. PrintInfoLabel takes its last six characters, so it must
        /// be at least six characters long when a pass label is printed.
        /// </summary>
        string mac = "";

        /// <summary>
        /// Result of the latest testcom call: 1 to 4 name the request that was matched, and 5 means
        /// nothing matched.
        /// </summary>
        int com1 = 0;

        /// <summary>
        /// Field split of the board record line, filled by zjistiMac. MaNahranyFW declares its own
        /// local variable with the same name.
        /// </summary>
        string[] rozdelenaradka = null;
        /// <summary>
        /// Filled by FTPGetFileList and iterated by DeleteFiles. A listing that fails leaves the
        /// previous content in place.
        /// </summary>
        string[] filelist = null;

        private System.ComponentModel.IContainer components = null;

        public FormE1_IPLCxx1_IMX()
        {
            // The Load handler wired up here is what starts the test sequence.
            InitializeComponent();
        }

        #endregion
        #region --------------  Start  --------------
        /// <summary>
        /// Funkce startStart
        /// </summary>
        private void Start()
        {

            // Allows the label prompt in FinalTest. It is set only here, above the start label, so
            // once an operator declines printing it stays off for every later unit in this form.
            FormStart.printOKlabel = true;
            // Counts failed scan rounds. It is declared above the label, so jumping back to start
            // does not reset it, and failures add up across all units tested in this form. After
            // three retries, the next failed round closes the form.
            int pocitadlo = 0;

            #region vytvoření protokolu
        // Each pass here starts a new unit: a fresh protocol and log, reset checkboxes, a
        // reconnected supply, reread server parameters and rescanned boards. Both failed scans and
        // a Yes in Test's closing dialog jump back here.
        start:
            createprotokol();
            #endregion

            #region nastaveni stromu checkboxu testu a vypnuti leadu
            // Marks every step to run and greys it until Test recolors it.
            foreach (TreeNode node in this.treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            this.treeView1.Refresh();
            #endregion

            #region Naplnění Labelu pro module name a nazvu modulu
            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer3.Panel2, this.Name);
            #endregion
            #region Kill all qbp processes - when module not down properly from last cycle

            // Uses the port from settings. StartTestRigol then connects again on port 5555 and
            // checks the instrument identity.
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")));
            Thread.Sleep(500);

            KillProcess killprocess = new KillProcess("qbp");

            #endregion
            #region start prog.
            //zde zahájí proces testů
            StartTestRigol();
            #endregion


            #region zjištění zda deska obsahuje LCD      
            // Only the first line of the parameter 29 response is used.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID.ToString() + "&id_param=29", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("LCD - parametr 29: " + datafromserver[0]);
            // On the first unit this dialog is shown, but Test clears error and rechecks every
            // node, so only the dialog and its protocol line remain. On later units it is silent
            // if the previous unit failed. LCD_displej keeps its old value, which is false for the
            // first unit.
            if (datafromserver[0].Contains("error"))
            {
                ShowError(datafromserver[0]);
            }
            else
            {
                // Any value not containing the phrase bez displeje, including an empty line,
                // counts as a board with a display.
                if (datafromserver[0].IndexOf("bez displeje") < 0)
                {
                    LCD_displej = true;
                    Writelog("Modul obsahuje displej");
                }
                else
                {
                    LCD_displej = false;
                    Writelog("Modul neobsahuje displej");
                }
            }
            #endregion
            #region QR1
            // Cleared before each dialog so that a closed or cancelled scan leaves null instead of
            // the previous board's code. The result is read back from FormStart.qrcode.
            FormStart.qrcode = null;
            FormQRCode formqrcode = new FormQRCode("Načti základní DPS");
            formqrcode.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // Padding affects only the protocol text; for example, a scan of 123 is written as
            // 000123, while the stored serial stays 123.
            TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");

            #endregion
            #region QR2
            FormStart.qrcode = null;
            formqrcode = new FormQRCode("Načti procesorovou DPS");
            formqrcode.ShowDialog();
            DPSplcserialnumber = FormStart.qrcode;
            TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena procesorová DPS s číslem " + (DPSplcserialnumber ?? "").PadLeft(6, '0') + "\r\n");
            #endregion
            #region QR3
            if (LCD_displej)
            {
                FormStart.qrcode = null;
                formqrcode = new FormQRCode("Načti desku s displejem nebo ledkami.");
                formqrcode.ShowDialog();
                DPSledserialnumber = FormStart.qrcode;
                TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena deska s LED s číslem " + (DPSledserialnumber ?? "").PadLeft(6, '0') + "\r\n");

                // A serial counts as missing when it is null, empty or exactly 000000. The check
                // uses the raw scan, so a scan of 0 is accepted.
                if ((DPSplcserialnumber == "" || DPSplcserialnumber == null || DPSplcserialnumber == "000000") ||
                    (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000") ||
                    (DPSledserialnumber == "" || DPSledserialnumber == null || DPSledserialnumber == "000000"))
                {
                    if (pocitadlo < 3)
                    {
                        pocitadlo++;//pokud po 3x se nepovede načtení qr ukončí se start.
                        goto start;
                    }
                    else
                    {
                        // The form closes without running Test. At this point the supply has been
                        // configured but its output has not been switched on by this pass.
                        this.Close();
                        return;
                    }
                }
            }
            else
            {

                // Same rule without the display board, which is neither scanned nor required.
                if ((DPSplcserialnumber == "" || DPSplcserialnumber == null || DPSplcserialnumber == "000000") ||
                    (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000"))
                {
                    if (pocitadlo < 3)
                    {
                        pocitadlo++;//pokud se nepovede načtení qr ukončí se start.
                        goto start;
                    }
                    else
                    {
                        this.Close();
                        return;
                    }
                }
            }
            #endregion

            // Test returns true only when the operator chose Yes to test another unit.
            if (Test())
            {
                goto start;
            }
        }
        #endregion



        #region --------------  Test  --------------
        /// <summary>
        /// Funkce ktera spousti postupne jednotlive testy
        /// </summary>
        private Boolean Test()
        {
            // Runs the steps whose nodes are checked, by index 0 to 6; node 7 is never read. Each
            // step unchecks its own node, and ShowError unchecks all nodes, so after a failure the
            // remaining ifs are skipped. Calls already inside a running block still execute. Every
            // path ends at konec.
            treeView1.SelectedNode = null;
            // ShowError(string) only shows its dialog while this is false, so it must be cleared
            // for each unit.
            error = false;


            // This also undoes any unchecking caused by errors raised during Start.
            foreach (TreeNode node in this.treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.Transparent;
            }

            #region Test mac
            if (LCD_displej)
            {
                // Reading the same code for two boards jumps straight to konec, skipping every
                // step and the setup prompt.
                if (DPSmainserialnumber == DPSplcserialnumber | DPSledserialnumber == DPSplcserialnumber | DPSledserialnumber == DPSmainserialnumber)
                {
                    ShowError("Byly načteny stejné DPS !");
                    goto konec;
                }
            }
            else
            {
                if (DPSmainserialnumber == DPSplcserialnumber)
                {
                    ShowError("Byly načteny stejné DPS !");
                    goto konec;
                }
            }
            #endregion

            #region kontrola vhodnych desek
            // An unsuitable board does not jump to konec. The setup prompt below still appears,
            // but the first such error unchecks all nodes, so no step runs.
            if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber))
            {
                ShowError("DPS " + DPSmainserialnumber + " není vhodná pro tento výrobek!");
            }
            if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber))
            {
                ShowError("DPS " + DPSplcserialnumber + " není vhodná pro tento výrobek!");
            }

            if (LCD_displej)
            {
                if (!Vhodnadeska(FormStart.moduleID, DPSledserialnumber))
                {
                    ShowError("DPS " + DPSledserialnumber + " není vhodná pro tento výrobek!");
                }
            }

            #endregion



            string dotaz;
            string nadpis;
            MessageBoxButtons tlacitka;
            MessageBoxIcon ikona;
            DialogResult result;
            dotaz = "Připojte periferie, síť a napájení";
            nadpis = "Připojte periferie, síť a napájení!";
            tlacitka = MessageBoxButtons.OK;
            ikona = MessageBoxIcon.Information;
            // Blocks until the operator confirms the unit is connected, before the first step
            // switches the supply on.
            result = MessageBox.Show(dotaz, nadpis, tlacitka, ikona);


            #region kontrola min_el_prikonu modulu
            // Switches channel 1 on and measures the draw; the output stays on for the later
            // steps.
            if (treeView1.Nodes[0].Checked)
            {
                MinPowerTest(treeView1.Nodes[0]);
                Application.DoEvents();
            }
            #endregion

            #region DeleteFile SD Module
            if (treeView1.Nodes[1].Checked)
            {
                // The MAC has to be known before SetmoduleIP, which addresses the module by MAC.
                // This is the only place mac is assigned, so skipping node 1 leaves it empty on
                // the first unit, or holding the previous unit's value, for the IP setup in node 5
                // and the label.
                mac = zjistiMac(DPSplcserialnumber);
                SetmoduleIP();
                DeleteFiles(treeView1.Nodes[1]);
                Application.DoEvents();
            }
            #endregion

            #region UploadTestFiles
            // Depends on moduleip having been set under node 1.
            if (treeView1.Nodes[2].Checked)
            {
                UploadTestFiles(treeView1.Nodes[2]);
                Application.DoEvents();
            }
            #endregion

            #region test beeper
            if (treeView1.Nodes[3].Checked)
            {
                // Power-cycles the module, taking about 25 s, so the beeper question follows a
                // fresh power-up.
                RestartModule();
                TestBeeper(treeView1.Nodes[3]);
                Application.DoEvents();
            }
            #endregion

            #region Test com
            if (treeView1.Nodes[4].Checked)
            {
                // Parameter 75 is the RS485 count and 74 the RS232 count, both matched as
                // substrings. A value of 1 tests PLC port 4 for RS485 or port 2 for RS232. A value
                // of 2 tests both ports of that kind. A value containing both digits tests port 4
                // or port 2 twice. A failed port calls ShowError, but the remaining port tests in
                // this block still run.
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID.ToString() + "&id_param=75", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("RS485 počet: " + datafromserver[0]);
                string datafromserver_RS485 = datafromserver[0];
                if (datafromserver_RS485.Contains("1"))
                {
                    testKomunikace(4, findsetting.FindValueOf("par_com4"), treeView1.Nodes[4]);
                }
                if (datafromserver_RS485.Contains("2"))
                {
                    testKomunikace(3, findsetting.FindValueOf("par_com3"), treeView1.Nodes[4]);
                    testKomunikace(4, findsetting.FindValueOf("par_com4"), treeView1.Nodes[4]);
                }

                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID.ToString() + "&id_param=74", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("RS232 počet: " + datafromserver[0]);
                string datafromserver_RS232 = datafromserver[0];
                if (datafromserver_RS232.Contains("1"))
                {
                    testKomunikace(2, findsetting.FindValueOf("par_com2"), treeView1.Nodes[4]);
                }
                if (datafromserver_RS232.Contains("2"))
                {
                    testKomunikace(1, findsetting.FindValueOf("par_com1"), treeView1.Nodes[4]);
                    testKomunikace(2, findsetting.FindValueOf("par_com2"), treeView1.Nodes[4]);
                }

                // The LED check opens all four PC ports whatever the counts above were.
                TestLED(treeView1.Nodes[4]);
                Application.DoEvents();
            }
            #endregion

            #region RTC nastavit
            // Redoes the IP setup by MAC before the manual check and the telnet RTC step.
            // RTCviaTelnet runs even when the manual check failed, because the node state is read
            // only once here.
            if (treeView1.Nodes[5].Checked)
            {
                SetmoduleIP();
                ManualSetRTC(treeView1.Nodes[5]);
                RTCviaTelnet(treeView1.Nodes[5]);

                Application.DoEvents();
            }
            #endregion

            #region Final test
            // FinalTest uploads the protocol and log, loads the final files and offers the pass
            // label.
            if (treeView1.Nodes[6].Checked)
            {
                FinalTest(treeView1.Nodes[6]);
                Application.DoEvents();
            }
            #endregion


        // Every path ends here, so channel 1 is switched off whether the unit passed, failed or
        // was rejected for duplicate boards.
        konec:
            #region Vypnuti AV
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            Thread.Sleep(100);
            #endregion


            #region vysledek testu
            // Both branches differ only in their text. Yes returns true and Start tests another
            // unit. No closes the form and then falls through to return false. Cancel returns
            // false and leaves the form open and idle.
            if (error)
            {
                dotaz = "Špatné iPLC !!!\r\n Chcete pokračovat výrobou dalšího iPLC? ";
                nadpis = "Výrobní test";
                tlacitka = MessageBoxButtons.YesNoCancel;
                ikona = MessageBoxIcon.Information;
                result = MessageBox.Show(dotaz, nadpis, tlacitka, ikona);
                if (result == DialogResult.No)
                {
                    this.Close();
                }
                if (result == DialogResult.Yes)
                {
                    return true;
                }
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }
            else
            {

                dotaz = "iPLC bylo otestováno!\r\n Chcete pokračovat výrobou dalšího iPLC? ";
                nadpis = "Výrobní test";
                tlacitka = MessageBoxButtons.YesNoCancel;
                ikona = MessageBoxIcon.Information;
                result = MessageBox.Show(dotaz, nadpis, tlacitka, ikona);
                if (result == DialogResult.No)
                {
                    this.Close();
                }
                if (result == DialogResult.Yes)
                {
                    return true;
                }
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }
            #endregion

            return false;
        }

        #endregion



        //get IP settings. Set pocatek IP according to last 2 numbers of MAC 
        private void SetmoduleIP()
        {
            // Only when CHIPTOOL.SetIP(mac) reports success does this wait 2 s and load moduleip
            // from the iPLCIP setting. Otherwise moduleip keeps its previous value and no error is
            // raised.
            CHIPTOOL snmpchiptool = new CHIPTOOL();
            Writelog("Set IP");
            if (snmpchiptool.SetIP(mac))
            {
                Thread.Sleep(2000);
                Writelog("Proběhlo nastavení IP adresy pomocí mac " + mac + " na adresu 192.168.1.37");

                moduleip = findsetting.FindValueOf("iPLCIP");
            }
        }

        #region --------------  Delete files within module via FTP -------------- 
        private void DeleteFiles(TreeNode node)
        {
            // Saved because the FTP helpers overwrite error. The OR at the end keeps an earlier
            // failure while letting the login probes below use error as their own result.
            bool errorbefore = error;
            try
            {
                Writelog("Pokus o přihlášení FTP pomocí ftp ftp");
                // The listing goes into the filelist field, and error now reflects only whether
                // this login worked.
                FTPGetFileList(filelist, "ftp", "ftp");
                if (error)//kdyz FTP nehalsi spravne heslo, posune se na ho nacitani do archi
                {
                    Writelog("Pokus o přihlášení FTP pomocí <FTP_ROOT_USER> <FTP_ROOT_PASSWORD>");
                    // The second credential pair is tried only after the first login failed. If it
                    // also fails, error stays true and the OR at the end reports the step as
                    // failed.
                    FTPGetFileList(filelist, "<FTP_ROOT_USER>", "<FTP_ROOT_PASSWORD>");
                    if (error)//kdyz neprihlasi ani jedno heslo tak konci uspesne
                    {
                        node.Checked = false;
                    }
                    else//kdyz prihlasi heslo do root konci OK a nacitani vsech souboru v seznamu mazani
                    {
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        // Drops the failure left by the first login, so from here only delete
                        // errors count.
                        error = false;
                        foreach (string soubor in filelist)
                        {
                            // Drops the first three characters of each listing entry; for example,
                            // abcX.TXT deletes X.TXT. An entry shorter than three characters
                            // throws, and the catch below only logs it, leaving the remaining
                            // files in place.
                            string filename = soubor.Substring(3, soubor.Length - 3);
                            FTPDeleteFile("ftp://" + moduleip + "//A:/" + filename, "<FTP_ROOT_USER>", "<FTP_ROOT_PASSWORD>");
                        }
                    }
                    // Runs after either outcome of the second login: it power-cycles the module
                    // and redoes the IP setup.
                    RestartModule();
                    SetmoduleIP();
                }
                else
                {
                    Writelog("Pokus o přihlášení FTP pomocí ftp ftp");
                    foreach (string soubor in filelist)
                    {
                        string filename = soubor.Substring(3, soubor.Length - 3);
                        // FTPDeleteFile only ever sets error, so one failed delete marks the whole
                        // step.
                        FTPDeleteFile("ftp://" + moduleip + "//A:/" + filename, "ftp", "ftp");
                    }
                    if (error)
                    {
                        node.Checked = false;
                    }
                    else
                    {
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        Writeprotocol("DEL", "Delete file from ftp", "OK");
                        error = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged; the node color and error keep whatever was set
                // before the throw.
                Writelog(ex.ToString());
            }
            error = errorbefore | error;
        }

        #endregion

        #region --------------  FTP FILES UPLOAD  --------------
        private void UploadTestFiles(TreeNode node)
        {
            bool errorbefore = error;
            //nahrani souboru do zarizeni
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID.ToString() + "&id_param=73", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Testovací Projekt - parametr 73: " + datafromserver[0]);
            // Collapses doubled backslashes, so C:\\test\\files becomes C:\test\files. GetFiles
            // throws if the folder is missing, and this method does not catch that.
            string dir = datafromserver[0].Replace(@"\\", @"\");
            string[] fileList = System.IO.Directory.GetFiles(dir);
            bool chybauploadu = false;
            foreach (string file in fileList)
            {
                // FTPUploadfile resets error before each file, so chybauploadu is what carries an
                // earlier file's failure forward.
                FTPUploadfile(file, "ftp", "ftp");
                chybauploadu = chybauploadu || error;
            }
            error = error || chybauploadu;
            if (!error)
            {
                Writeprotocol("FILES", "Upload test files from " + dir, "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("FILES", "Upload test files " + dir, "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                // Unchecks every node, so the remaining steps of Test are skipped.
                ShowError();
            }
            error = errorbefore | error;
        }

        private void UploadFinalFiles(TreeNode node)
        {
            // Same pattern as UploadTestFiles but with parameter 114. It first runs DeleteFiles on
            // the same node, which may color the node green before the upload result recolors it.
            // The 2 s pause at the end runs on every outcome.
            bool errorbefore = error;
            //nahrani souboru do zarizeni
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID.ToString() + "&id_param=114", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Testovací Projekt - parametr 114: " + datafromserver[0]);
            string dir = datafromserver[0].Replace(@"\\", @"\");
            DeleteFiles(node);
            string[] fileList = System.IO.Directory.GetFiles(dir);
            bool chybauploadu = false;
            foreach (string file in fileList)
            {
                FTPUploadfile(file, "ftp", "ftp");
                chybauploadu = chybauploadu || error;
            }
            error = error || chybauploadu;
            if (!error)
            {
                Writeprotocol("FILES", "Upload final files from " + dir, "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("FILES", "Upload final files " + dir, "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
            }
            error = errorbefore | error;
            Thread.Sleep(2000);
        }
        private void FTPUploadfile(string filetoupload, string user, string password)
        {
            // Clears the shared flag so that error afterwards reflects this file alone; callers
            // that need earlier failures keep their own copy.
            error = false;
            try
            {
                FileInfo uploadfile = new FileInfo(filetoupload);

                // The target is the module's A: drive, using the local file name without its
                // folder.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "/A:/" + uploadfile.Name));
                request.Credentials = new NetworkCredential(user, password);
                request.KeepAlive = false;
                // KeepAlive false closes the control connection after each file, and the request
                // times out after 5 s.
                request.Timeout = 5000;
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.UseBinary = true;
                request.ContentLength = uploadfile.Length;
                // Copies in 2 KB chunks until Read returns 0 at the end of the file.
                int bufferLength = 2048;
                byte[] buffer = new byte[bufferLength];

                Thread.Sleep(200);
                using (FileStream openuploadfile = uploadfile.OpenRead())
                {
                    Thread.Sleep(200);
                    using (Stream myStream = request.GetRequestStream())
                    {
                        int readed = openuploadfile.Read(buffer, 0, bufferLength);
                        while (readed != 0)
                        {
                            myStream.Write(buffer, 0, readed);
                            readed = openuploadfile.Read(buffer, 0, bufferLength);
                        }
                        myStream.Close();
                    }
                    openuploadfile.Close();
                }

                TbLog.AppendText(DateTime.Now.ToString() + " Uploading file: " + filetoupload.ToString() + " OK\r\n");
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " Uploading file : " + filetoupload.ToString() + " ERROR\r\n");
                // Any failure, such as a refused login, a timeout or an unreadable local file,
                // unchecks all nodes through ShowError and leaves error true.
                ShowError();
            }

        }



        #endregion
        #region --------------  FTP File List  --------------
        private void FTPGetFileList(string[] FTPFileList, string user, string password)
        {
            // Lists the A: drive in active mode (UsePassive false) with a 1 s timeout. Error is
            // overwritten: true on any failure, false on success.
            FtpWebRequest ftpUriReq;

            try
            {
                ftpUriReq = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "//A:"));
                ftpUriReq.Credentials = new NetworkCredential(user, password);
                ftpUriReq.Timeout = 1000;
                ftpUriReq.KeepAlive = true;
                ftpUriReq.Method = WebRequestMethods.Ftp.ListDirectory;
                ftpUriReq.UseBinary = true;
                ftpUriReq.UsePassive = false;

                using (FtpWebResponse ftpResponse = (FtpWebResponse)ftpUriReq.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(ftpResponse.GetResponseStream()))
                    {
                        // Splitting on CRLF with empty entries removed keeps a trailing newline
                        // from adding a blank name.
                        filelist = streamReader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var item in filelist)
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : " + item + "\r\n");
                        }
                    }
                }
                error = false;
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : READING ERROR \r\n");
                error = true;
            }

            ftpUriReq = null;

        }
        #endregion
        #region --------------  FTP Delete file  --------------

        private void FTPDeleteFile(string filename, string user, string password)
        {

            // Sends a single DELETE for a full ftp URI with a 3 s timeout. A failure sets error
            // without calling ShowError, so the other nodes stay checked.
            try
            {
                FtpWebRequest ftpUriReq = (FtpWebRequest)WebRequest.Create(new Uri(filename));
                ftpUriReq.Credentials = new NetworkCredential(user, password);
                ftpUriReq.Method = WebRequestMethods.Ftp.DeleteFile;
                ftpUriReq.UsePassive = false;
                ftpUriReq.UseBinary = true;
                ftpUriReq.Timeout = 3000;
                ftpUriReq.KeepAlive = true;
                ftpUriReq.EnableSsl = false;
                FtpWebResponse ftpResponseDelete = (FtpWebResponse)ftpUriReq.GetResponse();
                ftpResponseDelete.Close();
                ftpUriReq = null;

                TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + " |OK|\r\n");
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + " |ERROR|\r\n");
                error = true;

            }


        }
        #endregion


        private void FormMain_Load(object sender, EventArgs e)
        {
            // The whole sequence runs inside the Load event. Start returns only after Cancel,
            // after a No that closes the form, or after repeated failed scans.
            Start();
        }
        private void FormUI010_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        #region --------------  Power test  --------------
        private void MinPowerTest(TreeNode node)
        {
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID.ToString() + "&id_param=133", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Min povolený testovací příkon: " + datafromserver[0]);
            double minpredpoklad = Convert.ToDouble(datafromserver[0].Replace(".", ","));

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID.ToString() + "&id_param=134", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            Writelog("Max povolený testovací příkon: " + datafromserver[0]);
            double maxpredpoklad = Convert.ToDouble(datafromserver[0].Replace(".", ","));


            // Sets channel 1 to 24 V with a 2 A limit and switches the output on, then waits 20 s
            // before reading the power.
            RIGOLDP832A.writeLine(":INST CH1");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 2.0");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 24");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH1,24V,2.0A,ON\r\n");
            Thread.Sleep(20000);

            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            try
            {
                minpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ",")); ;

                // Both bounds are exclusive: with a range of 2 to 6, a reading of exactly 6 is
                // BAD.
                if (minpower > minpredpoklad && minpower < maxpredpoklad)
                {
                    Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (" + minpredpoklad.ToString() + " - " + maxpredpoklad.ToString() + ") ", "OK");
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W \t\t|OK|\r\n");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                }
                else
                {
                    Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (" + minpredpoklad.ToString() + " - " + maxpredpoklad.ToString() + ")) ", "BAD");
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W \t\t|BAD|\r\n");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError();
                }
            }
            catch
            {
                // A failed read or parse reports BAD with the previous value of minpower.
                // ShowError ends the remaining steps, but this node is not recolored.
                Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (" + minpredpoklad.ToString() + " - " + maxpredpoklad.ToString() + ") ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower.ToString() + "W \t\t|BAD|\r\n");
                ShowError();
            }

        }

        #endregion

        #region --------------  Test COM  --------------
        /**1,2,3,4 - com port PC pripojeny mezi konektory iplc**/

        private bool testKomunikace(int PLCport, string PCcom, TreeNode node)
        {
            //skutecne zapnuti irplc
            RIGOLDP832A.writeLine(":OUTP CH1,ON" + "\r\n");
            // Channel 1 is switched on and this 8 s wait repeats for every port tested, even when
            // the supply is already on.
            Thread.Sleep(8000);

            com1 = 0;
            // The port passes only when the request number seen equals PLCport; for example,
            // testKomunikace(3, ...) passes only if the third request arrives on the given PC
            // port. A result of 5 always fails.
            com1 = testcom(PLCport, PCcom);
            string DialogText = "Chyba komunikace:\r\n\n";
            switch (com1)
            {
                case 0:
                    DialogText += "COM - netestován\r\n";
                    break;
                case 1:
                    DialogText += "COM - OK\r\n";
                    break;
                case 2:
                    DialogText += "kabel COM je špatně zapojen\r\n";
                    break;
                case 3:
                    DialogText += "kabel COM je špatně zapojen\r\n";
                    break;
                case 4:
                    DialogText += "kabel COM je špatně zapojen\r\n";
                    break;
                case 5:
                    DialogText += "COM - nemá připojen kabel označený názvem COM nebo NEKOMUNIKUJE\r\n";
                    break;
                default:
                    break;
            }
            DialogText += " Otestovat Znovu ? ";


            if (com1 != PLCport)
            {
                Writeprotocol("COM", PLCport.ToString() + " communication test ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " ERROR" + "\r\n");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
                return false;
            }
            else
            {
                Writeprotocol("COM", PLCport.ToString() + " communication test ", "OK");
                TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport.ToString() + " OK" + "\r\n");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }


        }

        /// <summary>
        /// Listens on the PC port at 9600 8N1 with a 12 s read timeout. It collects bytes as hex
        /// text until one of four marker strings appears and at least 16 hex characters have
        /// arrived. It then answers with the fixed reply for that marker and returns its number
        /// from 1 to 4.
        /// </summary>
        private int testcom(int port, string com)
        {
            // Closes the shared port first, in case an earlier check left it open.
            while (test.IsOpen) //testuje zda je majak uzavreny pointer.
            {
                test.Close();
                Thread.Sleep(200);
            }
            int open;
            int testbyte;
            string hex;
            string hexdata;
            try
            {
                test.PortName = com;
                test.BaudRate = 9600;
                test.DataBits = 8;
                test.Parity = Parity.None;
                test.StopBits = StopBits.One;
                test.WriteBufferSize = 30000;
                test.ReadTimeout = 12000;

                test.Open();
                Writelog("Port " + com + " otevřen.");

            }
            catch (Exception ex)
            {
                // After a failed open, the ReadByte below throws and the loop ends with the result
                // 5.
                ShowError("Nebylo možné port " + com + " otevřít" + ex.ToString());
            }

            // Default result, kept when no marker is recognised.
            open = 5;
            hexdata = "";

            do
            {
                try
                {
                    // Each byte becomes two hex digits, so 8 bytes give the 16 characters the loop
                    // condition waits for.
                    testbyte = test.ReadByte();
                    hex = String.Format("{0:X2}", testbyte);   //cislo prevede na jeden byte v Hexa tvaru
                    hexdata = hexdata + hex;     //opakovane scitani hexdata pomoci retezcu

                }
                catch
                {
                    // A timeout ends collection, and the marker checks below still run on whatever
                    // arrived.
                    open = 5;
                    break;
                }

            } while ((hexdata.IndexOf("0103000A", 0) <= -1 || hexdata.Length < 16) && (hexdata.IndexOf("0103000B", 0) <= -1 || hexdata.Length < 16) && (hexdata.IndexOf("0103000C", 0) <= -1 || hexdata.Length < 16) && (hexdata.IndexOf("0103000D", 0) <= -1 || hexdata.Length < 16));

            // These checks do not exclude each other: when several markers arrived, every matching
            // reply is written and the highest number is returned.
            if (hexdata.IndexOf("0103000A", 0) > -1)
            {
                byte[] myWriteBuffer = { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                test.Write(myWriteBuffer, 0, myWriteBuffer.Length);
                open = 1;
            }

            if (hexdata.IndexOf("0103000B", 0) > -1)
            {
                byte[] myWriteBuffer = { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                test.Write(myWriteBuffer, 0, myWriteBuffer.Length);
                open = 2;
            }

            if (hexdata.IndexOf("0103000C", 0) > -1)
            {
                byte[] myWriteBuffer = { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                test.Write(myWriteBuffer, 0, myWriteBuffer.Length);
                open = 3;
            }

            if (hexdata.IndexOf("0103000D", 0) > -1)
            {
                byte[] myWriteBuffer = { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 };
                test.Write(myWriteBuffer, 0, myWriteBuffer.Length);
                open = 4;
            }
            try
            {
                test.Close();

            }
            catch (Exception ex)
            {
                ShowError("Nebylo možné port " + com + " zavřít" + ex.ToString());
            }

            return open;
        }

        #endregion

        /// <summary>
        /// Power-cycles the module through channel 1 (off, about 5 s, on, then a 20 s wait), about
        /// 25 s in all, blocking the UI thread.
        /// </summary>
        private void RestartModule()
        {
            // Reset plc after changes in setting
            RIGOLDP832A.writeLine(":OUTP CH1,OFF" + "\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
            Thread.Sleep(5000);
            RIGOLDP832A.writeLine(":OUTP CH1,ON" + "\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON\r\n");

            Thread.Sleep(20000);

        }

        #region --------------  Test Beeper  --------------
        /// <summary>
        /// vyčkání na beeper, který musí být slyšet při zapnutí
        /// </summary>
        private void TestBeeper(TreeNode node)
        {

            string dotaz;
            string nadpis;
            MessageBoxButtons tlacitka;
            MessageBoxIcon ikona;
            DialogResult result;
            // The result depends only on the operator's Yes or No; No ends the remaining steps
            // through ShowError.
            dotaz = "Byl slyšet pípák?";
            nadpis = "Test Beeper";
            tlacitka = MessageBoxButtons.YesNo;
            ikona = MessageBoxIcon.Information;
            result = MessageBox.Show(dotaz, nadpis, tlacitka, ikona);
            if (result == DialogResult.Yes)
            {
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                Writeprotocol("BEEPER", "Beeper test ", "OK");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  OK " + "\r\n");
            }
            else
            {
                Writeprotocol("BEEPER", "Beeper test ", "BAD");
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  ERROR " + "\r\n");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
            }
        }

        #endregion
        #region --------------  Error  --------------
        /// <summary>
        /// Silent failure: no dialog and no protocol line. Because it sets error, a later
        /// ShowError(string) for the same unit also shows nothing.
        /// </summary>
        private void ShowError()
        {
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = false;
            }
            error = true;
        }
        #endregion

        #region --------------  TEST LED    --------------
        /// <summary>
        /// testuje diodu potvrzenim
        /// </summary>

        private void TestLED(TreeNode node)//COM test
        {
            // Opens the PC ports named by par_com1 to par_com4 and attaches a handler to each that
            // answers every incoming request, then asks the operator whether all communication
            // LEDs blink. The finally block closes all four ports. A port that fails to open
            // throws before the question is asked, and the exception propagates to Test.
            TbLog.AppendText(DateTime.Now.ToString() + ": iPLC LED Test ..." + "\r\n");

            //vytvoření dvou písmen rozhodující o bliknutí diody COM1
            SerialPort port1 = new SerialPort();
            SerialPort port2 = new SerialPort();
            SerialPort port3 = new SerialPort();
            SerialPort port4 = new SerialPort();
            try
            {
            if (!port1.IsOpen)
            {
                port1.PortName = findsetting.FindValueOf("par_com1");
                port1.BaudRate = 9600;
                port1.DataBits = 8;
                port1.Parity = Parity.None;
                port1.StopBits = StopBits.One;
                port1.WriteBufferSize = 30000;
                port1.Close();
                port1.Open();
                port1.DiscardOutBuffer();
                port1.DiscardInBuffer();
                port1.ReadTimeout = 50;

            }
            else
            {
                port1.Close();
                port1.Open();
            }

            // DataReceived is raised on a worker thread, so the replies are sent while the message
            // box below blocks the UI thread.
            port1.DataReceived += new SerialDataReceivedEventHandler(testkontrola1);



            //vytvoření dvou písmen rozhodující o bliknutí diody COM2
            if (!port2.IsOpen)
            {
                port2.PortName = findsetting.FindValueOf("par_com2");
                port2.BaudRate = 9600;
                port2.DataBits = 8;
                port2.Parity = Parity.None;
                port2.StopBits = StopBits.One;
                port2.WriteBufferSize = 30000;
                port2.Close();
                port2.Open();
                port2.DiscardOutBuffer();
                port2.DiscardInBuffer();
                port2.ReadTimeout = 50;
            }
            else
            {
                port2.Close();
                port2.Open();
            }
            port2.DataReceived += new SerialDataReceivedEventHandler(testkontrola2);



            //vytvoření dvou písmen rozhodující o bliknutí diody COM3
            if (!port3.IsOpen)
            {
                port3.PortName = findsetting.FindValueOf("par_com3");
                port3.BaudRate = 9600;
                port3.DataBits = 8;
                port3.Parity = Parity.None;
                port3.StopBits = StopBits.One;
                port3.WriteBufferSize = 30000;
                port3.Close();
                port3.Open();
                port3.DiscardOutBuffer();
                port3.DiscardInBuffer();
                port3.ReadTimeout = 50;
            }
            else
            {
                port3.Close();
                port3.Open();
            }
            port3.DataReceived += new SerialDataReceivedEventHandler(testkontrola3);

            //vytvoření dvou písmen rozhodující o bliknutí diody COM4
            if (!port4.IsOpen)
            {
                port4.PortName = findsetting.FindValueOf("par_com4");
                port4.BaudRate = 9600;
                port4.DataBits = 8;
                port4.Parity = Parity.None;
                port4.StopBits = StopBits.One;
                port4.WriteBufferSize = 30000;
                port4.Close();
                port4.Open();
                port4.DiscardOutBuffer();
                port4.DiscardInBuffer();
                port4.ReadTimeout = 50;
            }
            else
            {
                port4.Close();
                port4.Open();
            }
            port4.DataReceived += new SerialDataReceivedEventHandler(testkontrola4);

            string dotaz;
            string nadpis;
            MessageBoxButtons tlacitka;
            MessageBoxIcon ikona;
            DialogResult result;
            dotaz = "Blikají všechny komunikační diody?";
            nadpis = "Test LED";
            tlacitka = MessageBoxButtons.YesNo;
            ikona = MessageBoxIcon.Information;
            result = MessageBox.Show(dotaz, nadpis, tlacitka, ikona);
            if (result == DialogResult.Yes)
            {
                // A Yes only unchecks the node; its color stays as the COM checks left it.
                node.Checked = false;
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  OK " + "\r\n");
                Writeprotocol("COM LED", "Comm LED test", "OK");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  ERROR " + "\r\n");
                Writeprotocol("COM LED", "Comm LED test", "BAD");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError();
            }

            }
            finally
            {
                // Closing the ports stops further replies. A handler that is still running may
                // then throw, which it swallows.
                port1.Close();
                port2.Close();
                port3.Close();
                port4.Close();
            }


        }

        private void testkontrola1(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Waits 40 ms so the rest of the request can arrive, discards everything read, and
                // sends the same reply testcom uses for the first marker. Any exception is
                // swallowed.
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(40);
                sp.ReadExisting();
                byte[] myWriteBuffer = { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                sp.Write(myWriteBuffer, 0, myWriteBuffer.Length);
            }
            catch
            {

            }
        }

        private void testkontrola2(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Same as testkontrola1, but with the reply for the second marker.
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(40);
                sp.ReadExisting();
                byte[] myWriteBuffer = { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                sp.Write(myWriteBuffer, 0, myWriteBuffer.Length);
            }
            catch
            {
            }
        }

        private void testkontrola3(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Same as testkontrola1, but with the reply for the third marker.
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(40);
                sp.ReadExisting();
                byte[] myWriteBuffer = { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                sp.Write(myWriteBuffer, 0, myWriteBuffer.Length);
            }
            catch
            {
            }
        }

        private void testkontrola4(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Same as testkontrola1, but with the reply for the fourth marker.
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(40);
                sp.ReadExisting();
                byte[] myWriteBuffer = { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 };
                sp.Write(myWriteBuffer, 0, myWriteBuffer.Length);
            }
            catch
            {
            }
        }

        #endregion

        #region --------------  Final test  --------------

        private void FinalTest(TreeNode node)
        {
            // Sends the protocol and log once per scanned board, together with the error flag,
            // before UploadFinalFiles runs, so the final upload's result is not in what is sent.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtocol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

            SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtocol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);

            if (LCD_displej)
            {
                SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "protocol", TbProtocol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "log", TbLog.Text, error);
            }
            // Uses the configured address directly, so the final upload targets it even when
            // SetmoduleIP did not run for this unit.
            moduleip = findsetting.FindValueOf("iPLCIP");
            UploadFinalFiles(node);

            // Answering No turns this prompt off for every later unit, because Start sets the flag
            // only once.
            if (FormStart.printOKlabel)
            {
                string dotaz;
                string nadpis;
                MessageBoxButtons tlacitka;
                MessageBoxIcon ikona;
                DialogResult result;
                dotaz = "Chcete vytisknout označovací štítek?";
                nadpis = "Označovací štítek";
                tlacitka = MessageBoxButtons.YesNo;
                ikona = MessageBoxIcon.Information;
                result = MessageBox.Show(dotaz, nadpis, tlacitka, ikona);
                if (result == DialogResult.Yes)
                {
                    PrintInfoLabel();
                }
                else
                {
                    FormStart.printOKlabel = false;
                }
            }



        }
        #endregion

        #region --------------  Zjisteni funkcnosti desky --------------
        /// <summary>
        /// Makes three queries: the components suitable for the product, their firmware data, and
        /// the scanned board's record. The first line of each response is blanked so the loops skip
        /// it.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku, string DPSserial)
        {
            try
            {
                string[] vhodnedesky = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                vhodnedesky[0] = "";
                string[] FWdesky = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                FWdesky[0] = "";
                string[] datadesky = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSserial, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                datadesky[0] = "";

                foreach (var variantadeskys in vhodnedesky)
                {
                    if (variantadeskys != "")//pokud endpoint prohledáváte jiný databáze může mít jinou syntaxi
                    {

                        if (variantadeskys.Split(new char[] { ';' })[0] == datadesky[1].Split(new[] { ';' })[1])//vargreg id vyrobku - syntaxe
                        {
                            return true;
                        }
                    }
                }
                // Reached only when nothing matched. Each component line whose second field equals
                // field 6 of the firmware response shows a message naming the required board, but
                // the result is still false.
                foreach (var variantadeskys in vhodnedesky)
                {
                    if (variantadeskys != "")
                    {

                        if (variantadeskys.Split(new char[] { ';' })[1] == FWdesky[1].Split(new[] { ';' })[6])//vargreg id vyrobku - syntaxe
                        {
                            MessageBox.Show("Musí být použita deska: " + FWdesky[1].Split(new[] { ';' })[6]);
                        }
                    }
                }
                return false;
            }
            catch
            {
                // A short or empty response, or a missing field, throws and lands here, so the
                // board counts as unsuitable.
                return false;
            }
        }
        #endregion
        private void OpenPictures(object sender, EventArgs e)
        {
            // Passes the clicked PictureBox's ImageLocation to Process.Start; other senders are
            // ignored.
            var pictureboxrservice = sender as PictureBox;
            if (pictureboxrservice != null)
            {
                Process.Start(pictureboxrservice.ImageLocation);
            }
        }



        #region --------------  Protokol  --------------

        private void createprotokol()
        {
            // Runs at every start label, so each unit gets a fresh log and a protocol headed by
            // FormStart.kazetaNAME and the tester's name.
            TbLog.Clear();
            TbLog.Refresh();
            TbProtocol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
            TbProtocol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");
        }

        private void Writelog(String message)
        {
            // Refresh and DoEvents let the log repaint while the sequence blocks the UI thread;
            // DoEvents also handles any other pending window messages.
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        private void Writeprotocol(String fce, String message, String Status)
        {
            TbLog.Refresh();
            string textwrite = fce + ": " + message;
            // Pads to 70 characters so the status column lines up in the monospaced protocol box;
            // for example, RTC: Set RTC has 12 characters and gets 58 spaces. Text that is already
            // 70 characters or longer is neither padded nor cut.
            int znakyk70 = 70 - textwrite.Length;

            string pam = textwrite;
            for (int i = 0; i < znakyk70; i++)
            {
                pam += " ";
            }

            TbProtocol.AppendText(DateTime.Now.ToString() + " " + pam + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }
        #endregion

        #region --------------  Rigol 832A  --------------
        /// <summary>
        /// Připojí zdroj Rigol DP832A a nastaví kanál 1
        /// </summary>
        private void StartTestRigol()
        {
            // Checks the identity reply for the DP832A string. On a match it sets channel 1 to 24
            // V and 1 A without switching the output on. Otherwise it only logs and shows a
            // message, and the test continues.
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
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
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!" + "\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!" + "\r\n");
            }

        }
        #endregion
        #region --------------  Error  --------------

        private void ShowError(string chyba)
        {
            // Acts only on the first error of a unit: it offers an error label, appends the
            // message to the protocol, unchecks all nodes and sets error. While error is true,
            // later calls do nothing, not even write a protocol line.
            if (!error)
            {
                FormWhatDoNext WhatDoNEXT = new FormWhatDoNext(chyba + "\r\n"
                                                              + "Chcete vytisknout označovací štítek?\r\n"
                                                              , "Vytisknout"
                                                              , ""
                                                              , "Netisknout"
                                                              , ""
                                                              , Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");

                WhatDoNEXT.ShowDialog();
                // A returnvalue of 1 prints an error label; any other value skips printing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Pads the message to 130 characters and splits it into a 60-character
                        // first line and a 70-character second line. A longer message is not
                        // padded, and its text past 130 characters is left off the label. The
                        // protocol line below then carries the padded text.
                        chyba = chyba.PadRight(130, ' ');

                        string labeltype = "ERROR: ";
                        string line1 = chyba.Substring(0, 60);
                        string line2 = chyba.Substring(60, 70);
                        string labelusername = FormStart.uzivatelJmeno;
                        string labeldatetime = DateTime.Now.ToString();
                        string serialnumber = DPSmainserialnumber;
                        string dpsserial = DPSmainserialnumber;
                        string result = "ERROR";
                        string productqty = "1";
                        string labelprintername = FormStart.printerNAME;
                        PrintLabelviamng PRINTLABVMNG = new PrintLabelviamng();
                        PRINTLABVMNG.Print(labeltype, line1, line2, labelusername, labeldatetime, serialnumber, dpsserial, result, productqty, labelprintername);

                        break;
                    case 3:
                        break;
                    default:
                        break;
                }

                TbProtocol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");

                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }


        }

        #endregion

        #region --------------  Print Label via mng --------------

        private void PrintInfoLabel()
        {
            // The pass label shows the product id and both board serials, and uses the last six
            // characters of the MAC as its serial. A MAC shorter than six characters throws here.
            string labeltype = "PN:" + FormStart.moduleID;
            string line1 = "Otestováno";
            string line2 = "MainDPS:" + DPSmainserialnumber + " + PlcDPS:" + DPSplcserialnumber;
            string labelusername = FormStart.uzivatelJmeno;
            string labeldatetime = DateTime.Now.ToString();
            string serialnumber = mac.Substring(mac.Length - 6, 6);
            string dpsserial = "MAC " + mac;
            string result = "TESTED";
            string productqty = "1";
            string labelprintername = FormStart.printerNAME;
            PrintLabelviamng PRINTLABVMNG = new PrintLabelviamng();
            PRINTLABVMNG.Print(labeltype, line1, line2, labelusername, labeldatetime, serialnumber, dpsserial, result, productqty, labelprintername);

        }

        #endregion


        private bool MaNahranyFW(string SerialNumber)
        {
            try
            {
                // Pads the serial to five digits, so 123 becomes 00123. It returns true at the
                // first record line whose sixth field parses as an integer above zero, skipping
                // short or non-numeric lines, and returns false otherwise or if any query throws.
                string DPSnum = SerialNumber.PadLeft(5, '0');
                string[] infodraddesky = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber.PadLeft(5, '0'), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                infodraddesky[0] = "";
                string[] FWdesky = SERVER.SEND("galsavel_vyroba/dps_info.php?type=ma_deska_polotovar&dps_vc=" + SerialNumber.PadLeft(5, '0'), "").Split(new string[] { ";" }, StringSplitOptions.None);


                foreach (var variantadeskys in infodraddesky)
                {
                    string[] rozdelenaradka = variantadeskys.Split(new char[] { ';' });

                    try
                    {
                        if (int.Parse(rozdelenaradka[5]) > 0)
                        {
                            Writelog("DPS: " + SerialNumber + " je vhodná pro tento výrobek. Deska ma nahrany FW.");
                            return true;
                        }
                    }
                    catch
                    {
                    }
                }
                Writelog("DPS: " + SerialNumber + " nema nahrany zadny fw.");
                return false;
            }
            catch
            {
                return false;
            }
        }

        #region --------------  Time set  --------------

        /// <summary>
        /// Nastaví RTC modulu přes telnet a po restartu ho zkontroluje
        /// </summary>
        private void RTCviaTelnet(TreeNode node)
        {
            // A second login attempt is made only when the first connection reports that it is not
            // connected.
            OpenTelnet(moduleip, 23, "tel", "tel");

            if (!telnet.IsConnected)
            {
                OpenTelnet(moduleip, 23, "tel", "tel");
            }

            // Date and time are taken from UTC. Day and month are sent without padding, the time
            // fields are padded to two digits, and each value is followed by a setRTC command.
            string zadejrtc = "date " + DateTime.UtcNow.Day.ToString() + "." + DateTime.UtcNow.Month.ToString() + "." + DateTime.UtcNow.Year.ToString();
            Writetelnet(zadejrtc);
            Thread.Sleep(2000);

            zadejrtc = ("date setRTC");
            Writetelnet(zadejrtc);
            Thread.Sleep(2000);

            zadejrtc = "time " + DateTime.UtcNow.Hour.ToString().PadLeft(2, '0') + ":" + DateTime.UtcNow.Minute.ToString().PadLeft(2, '0') + ":" + DateTime.UtcNow.Second.ToString().PadLeft(2, '0');
            Writetelnet(zadejrtc);
            Thread.Sleep(1000);
            zadejrtc = ("time setRTC");
            Writetelnet(zadejrtc);
            Thread.Sleep(2000);

            // The reply to test_RTC is only logged; it does not decide pass or fail.
            zadejrtc = ("test_RTC 2");
            Writetelnet(zadejrtc);
            Thread.Sleep(2000);

            String textwrite = Readtelnet();
            Writelog(textwrite);

            // The time and date checks below read the module after this power cycle of about 25 s.
            RestartModule();


            OpenTelnet(moduleip, 23, "tel", "tel");

            if (!telnet.IsConnected)
            {
                OpenTelnet(moduleip, 23, "tel", "tel");
            }
            zadejrtc = "\r\n";//probuzeni telnetu
            Writetelnet(zadejrtc);

            Thread.Sleep(2000);

            //telnet read TIMEZERO
            zadejrtc = "time";
            // The expected value is the current UTC hour and minute, built before the query, which
            // itself waits 2 s. The check only looks for this text anywhere in the reply.
            string TIMEZERO = DateTime.UtcNow.Hour.ToString().PadLeft(2, '0') + ":" + DateTime.UtcNow.Minute.ToString().PadLeft(2, '0');

            if (Writetelnet(zadejrtc).Contains(TIMEZERO))
            {
            }
            else
            {
                Writelog("Set RTC ERROR");
                Writeprotocol("RTC", "Set RTC", "ERROR");
                node.BackColor = Color.Red;
                // A time failure goes through ShowError. The date check below still runs, and if
                // it passes it recolors the node green and adds an OK line, while error stays set.
                ShowError("Nastavení RTC ERROR");
            }

            //telnet read DATEZERO
            zadejrtc = "date";
            // Expected day and month are zero-padded, so day 5 of month 3 is expected as 05.03.
            string DATEZERO = DateTime.UtcNow.Day.ToString().PadLeft(2, '0') + "." + DateTime.UtcNow.Month.ToString().PadLeft(2, '0');

            if (Writetelnet(zadejrtc).Contains(DATEZERO))
            {
                node.BackColor = Color.LightGreen;
                Writelog("Set RTC OK");
                Writeprotocol("RTC", "Set RTC", "OK");
            }
            else
            {
                Writelog("Set RTC ERROR");
                Writeprotocol("RTC", "Set RTC", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Nastavení RTC ERROR");
            }


            // The node is unchecked only here, after both checks.
            node.Checked = false;

        }
        #endregion

        private void TbProtocol_Click(object sender, EventArgs e)
        {
            // Clicking the protocol box moves the splitter to 100 px, widening the protocol.
            // Clicking the log moves it to 700 px, widening the log.
            splitContainer2.SplitterDistance = 100;
            this.Refresh();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            splitContainer2.SplitterDistance = 700;
            this.Refresh();
        }



        #region --------------kontrola mac vzor pro testovane produkty 19.4.2021 & plc check--------------
        private string zjistiMac(string SNdeskaSmac)
        {
            string mac = "";
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
            if (rozdelenaradka.Length == 8)
            {
                if (rozdelenaradka[7] != "")
                {
                    string[] cislo_mac = rozdelenaradka[7].Split(new char[] { '~' });
                    mac = cislo_mac[0];
                    Writelog("DPS: " + SNdeskaSmac + " Již obsahuje MAC adresu: " + mac);
                    return mac;
                }
            }


            if (mac == "")
            {
                string x = "galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + SNdeskaSmac + "&id_vyrobku=" + FormStart.moduleID;
                mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + SNdeskaSmac + "&id_vyrobku=" + FormStart.moduleID, "");
                Writelog(" Pro DPS: " + SNdeskaSmac + " byla vygenerována nová mac adresa: " + mac);
                return mac;
            }
            return "ERROR";
        }

        #endregion
        #region --------------Telnet             --------------
        /// <summary>
        /// Otevře telnet spojení Login s heslem a nastaví Prompt na # musi odpvidat na posledni radku
        /// </summary>
        /// <returns></returns>
        private bool OpenTelnet(string IP, int Port, string user, string password) //testuje telnet a defaultni login:#
        {
            #region XXX
            // Login succeeds when the reply contains logged in; any text that follows is read and
            // logged. A failure goes through ShowError, and callers do not check the returned
            // bool.
            Writelog("TELNET: connecting...");
            telnet = new TelnetConnection(IP, Port);
            string s = telnet.Login(user, password, 5000);
            Writelog("TELNET: " + s);
            string prompt = s.TrimEnd(new char[0]);
            if (s.Contains("logged in"))
            {
                Writelog(telnet.Read() + "TELNET: logged in TELNET");
                return true;
            }
            else
            {
                Writelog(telnet.Read() + "TELNET: connection ERROR!");
                ShowError("TELNET: connection ERROR!");
                return false;
            }
            #endregion
        }

        private string Writetelnet(String message)
        {
            // Waits a fixed 2 s after sending, then returns whatever has arrived; a slower reply
            // shows up in the next read instead.
            telnet.WriteLine(message);
            Writelog("TELNET WRITE: " + message);
            Thread.Sleep(2000);
            string data = telnet.Read();
            Writelog("TELNET READ: " + data);
            return data;
        }

        private string Readtelnet()
        {
            // Waits 1 s, then replaces CR and LF with spaces in both the log entry and the
            // returned text.
            Thread.Sleep(1000);
            string data = telnet.Read();
            Writelog("TELNET READ: " + data.Replace('\r', ' ').Replace('\n', ' '));
            return data.Replace('\r', ' ').Replace('\n', ' ');
        }

        #endregion

        private void ManualSetRTC(TreeNode node)
        {
            // Manual check of the buttons, their backlight and the user LED. Only an explicit No
            // fails, and this method does not set the date or time.
            string dotaz = "Zkontrolujte:\r\n- Funkčnost tlačítek nastavením data a času.\r\n- Podsvit tlačítek \r\n- Kontrola user LED";
            string nadpis = "Výrobní test";
            MessageBoxButtons tlacitka = MessageBoxButtons.YesNo;
            MessageBoxIcon ikona = MessageBoxIcon.Information;
            DialogResult result = MessageBox.Show(dotaz, nadpis, tlacitka, ikona);
            if (result == DialogResult.No)
            {
                node.BackColor = Color.Red;
                node.Checked = false;
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC buttons :  ERROR " + "\r\n");
                Writeprotocol("BUT", "buttons test", "BAD");
                ShowError();
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": iPLC buttons :  OK " + "\r\n");
                Writeprotocol("BUT", "buttons test", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }

        }



        private delegate void BarCodeEnd();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region --------------  Windows Form Designer generated code  --------------

        /// <summary>
        /// Test reads the tree nodes by position, so the order of this AddRange list defines the
        /// steps: 0 power, 1 delete files, 2 test files, 3 beeper, 4 COM, 5 RTC, 6 final. Node 7 is
        /// not read, and node texts and names play no part.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Test min power");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Delete files");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Upload test files");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Test beeper");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Test com");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Set RTC");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Upload final files");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormE1_IPLCxx1_IMX));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.BtInfo = new System.Windows.Forms.Button();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.TbProtocol = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(387, 264);
            this.TbLog.TabIndex = 3;
            this.TbLog.Click += new System.EventHandler(this.TbLog_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer3);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(784, 504);
            this.splitContainer1.SplitterDistance = 236;
            this.splitContainer1.TabIndex = 5;
            // 
            // splitContainer3
            // 
            this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer3.Location = new System.Drawing.Point(0, 0);
            this.splitContainer3.Name = "splitContainer3";
            // 
            // splitContainer3.Panel1
            // 
            this.splitContainer3.Panel1.Controls.Add(this.treeView1);
            // 
            // splitContainer3.Panel2
            // 
            this.splitContainer3.Panel2.Controls.Add(this.BtInfo);
            this.splitContainer3.Size = new System.Drawing.Size(784, 236);
            this.splitContainer3.SplitterDistance = 387;
            this.splitContainer3.TabIndex = 0;
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Checked = true;
            treeNode1.Name = "Node1";
            treeNode1.Text = "Test min power";
            treeNode2.Checked = true;
            treeNode2.Name = "Node0";
            treeNode2.Text = "Delete files";
            treeNode3.Checked = true;
            treeNode3.Name = "Node0";
            treeNode3.Text = "Upload test files";
            treeNode4.Checked = true;
            treeNode4.Name = "Node4";
            treeNode4.Text = "Test beeper";
            treeNode5.Checked = true;
            treeNode5.Name = "Node0";
            treeNode5.Text = "Test com";
            treeNode6.Checked = true;
            treeNode6.Name = "Node3";
            treeNode6.Text = "Set RTC";
            treeNode7.Checked = true;
            treeNode7.Name = "Node6";
            treeNode7.Text = "Upload final files";
            treeNode8.Checked = true;
            treeNode8.Name = "Node2";
            treeNode8.Text = "Save protocol";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8});
            this.treeView1.Size = new System.Drawing.Size(387, 236);
            this.treeView1.TabIndex = 0;
            // 
            // BtInfo
            // 
            this.BtInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BtInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 48F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.BtInfo.Location = new System.Drawing.Point(0, 0);
            this.BtInfo.Name = "BtInfo";
            this.BtInfo.Size = new System.Drawing.Size(393, 236);
            this.BtInfo.TabIndex = 5;
            this.BtInfo.Text = "...";
            this.BtInfo.UseVisualStyleBackColor = true;
            this.BtInfo.Visible = false;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.TbLog);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.TbProtocol);
            this.splitContainer2.Size = new System.Drawing.Size(784, 264);
            this.splitContainer2.SplitterDistance = 387;
            this.splitContainer2.TabIndex = 4;
            // 
            // TbProtocol
            // 
            this.TbProtocol.AcceptsTab = true;
            this.TbProtocol.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbProtocol.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbProtocol.Location = new System.Drawing.Point(0, 0);
            this.TbProtocol.Multiline = true;
            this.TbProtocol.Name = "TbProtocol";
            this.TbProtocol.Size = new System.Drawing.Size(393, 264);
            this.TbProtocol.TabIndex = 0;
            this.TbProtocol.Click += new System.EventHandler(this.TbProtocol_Click);
            // 
            // FormE1_IPLCxx1_IMX
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormE1_IPLCxx1_IMX";
            this.Text = "MXPLC_Runtime test";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormUI010_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
