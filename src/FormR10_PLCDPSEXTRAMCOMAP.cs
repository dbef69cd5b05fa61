/*
 * Drives a looping production sequence for one board at a time: the operator scans the board, then
 * the checked steps in treeView1 run in order: flash the test runtime, load the test project over
 * SSCP, assign a MAC address and register the board and print a label. Power and fixture state are
 * switched through Modbus mask writes to registers 9 and 11, and the RIGOLDP832A supply is driven
 * over LAN SCPI. Every step writes timestamped lines to TbLog and TbProtokol, and EndTest uploads
 * both to the server. The fields error, datafromserver and the FW data filled by FindFWs are
 * shared between steps, so the order in Test matters. ShowError latches error and unchecks every
 * node, which makes Test skip each remaining step for that board.
 */
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormR10_PLCDPSEXTRAMCOMAP : Form
    {
        /// <summary>
        /// One SSCP TCP client is shared by NahratTestproject and setMAC, and each of them calls
        /// Connect and Login again. Both timeouts start at 120 s and no checksum is used.
        /// </summary>
        SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120.0), TimeSpan.FromSeconds(120.0), ProtocolParser.ChecksumType.None);
        /// <summary>
        /// Static, so it holds one value across all instances of this form. Start and setMAC reset
        /// it to an empty string before a new address is looked up.
        /// </summary>
        public static string mac = "";

        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// LAN SCPI link to the bench supply. StartTestRigol connects it, and NahratTestRT switches
        /// channel 1 on.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-register buffer shared by ModbusReadFunction and ModbusMaskWriteFunction. After a
        /// call it holds the value last read or written.
        /// </summary>
        ushort[] values = new ushort[1];

        /// <summary>
        /// Set by FindFWs to the first file in the RT_BOOTLDR folder of the last firmware row
        /// returned. The flashing methods then use it as the image path.
        /// </summary>
        private string slozkaFinalRT;
        /// <summary>
        /// Cleared for each board in Test after the scan check. ShowError sets it, and EndTest uses
        /// it to choose the OK or ERROR outcome.
        /// </summary>
        private bool error = false;
        private string DPSmainserialnumber;
        private string DPSname = "";
        /// <summary>
        /// FindFWs fills DPSID and FWID. DPSID goes into the availability query in NahratTestRT,
        /// and FWID goes into the registration call in CreateLabel.
        /// </summary>
        private string DPSID;
        private string FWID;
        /// <summary>
        /// Neither field is assigned anywhere in this form, so the label and the registration
        /// request always carry these initial values.
        /// </summary>
        private string DPSADDRESS = "";
        private string addressID = "0";
        /// <summary>
        /// Scratch array of reply lines, overwritten by every server call. In NahratTestRT the call
        /// to FindFWs replaces it just before the availability reply is stored in it.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;
        private bool printlabel = true;
        /// <summary>
        /// Reset for each board and printed on the label once two fixed folder prefixes are
        /// stripped from it.
        /// </summary>
        private string uploadedFW = "";
        
        /// <summary>
        /// Controller address passed to every SSCP call made in this form.
        /// </summary>
        byte plcAddr = 1;

        public enum UPLCInternalBusDriverCommand : byte
        {
            Range = 1,
            CalibrateOffset = 2,
            CalibrateSpan = 3,
            UseRangesFromWeb = 4,
            ReadAI = 5,
        }
        
        /// <summary>
        /// Opens the Modbus master port here, so every later mask write can assume the port is
        /// open; FormMCIOII_FormClosed closes it.
        /// </summary>
        public FormR10_PLCDPSEXTRAMCOMAP()
        {
            InitializeComponent();
            MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, 
                System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
        }

        /// <summary>
        /// Start enters the endless Test loop, so this Load handler returns only when the loop
        /// exits. Until then the UI keeps responding through modal dialogs and
        /// Application.DoEvents.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        delegate void BarCodeEnd();
        /// <summary>
        /// Invoke runs BarCodeReadEnd on this form's UI thread, which it needs because it reads and
        /// writes the text boxes.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }

        /// <summary>
        /// Acts only on a six-character barcode. It puts a header above the current protocol text,
        /// then prepends the whole protocol to the barcode's text file in the
        /// FormStart.SAVEDATA[21] folder. Any other non-empty code shows a message and opens a new
        /// scan form with the same close handler, so the check repeats until six characters arrive.
        /// </summary>
        private void BarCodeReadEnd()
        {
            string cesta = "";

            if (FormStart.barcode != "" & FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    Writelog("Serial number: " + FormStart.barcode.ToString());

                    // The earlier protocol text is kept in mtext so the new header lines end up
                    // above it.
                    string mtext = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tMXIO  " + "\r\n";
                
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(mtext);

                    try
                    {
                        cesta = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        var builder = new System.Text.StringBuilder();
                        // The whole file is read into the builder before the writer opens the same
                        // path. The writer truncates the file, so reading afterwards would lose
                        // the old contents.
                        using (var reader = new StreamReader(cesta))
                        {
                            builder.AppendLine(TbProtokol.Text);
                            builder.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            builder.Append(reader.ReadToEnd());
                            reader.Close();
                        }
                        using (var writer = new StreamWriter(cesta))
                        {
                            writer.Write(builder.ToString());
                        }
                    }
                    catch
                    {                       
                        // Reached when the file cannot be read, for example when this barcode has
                        // no file yet. A new file is then written holding only the current
                        // protocol.
                        cesta = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";

                        StreamWriter sw = new StreamWriter(cesta);
                        sw.WriteLine(TbProtokol.Text);
                        sw.Close();
                    }
                }
                else
                {
                    string message = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result;
                    result = MessageBox.Show(message, caption, buttons);
                    FormBarCode form = new FormBarCode(6);
                    form.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    form.Show();
                }
            }
        }

        /// <summary>
        /// Runs once when the form loads: it resets the per-board state, configures the supply in a
        /// safe off state (or closes the form when the supply is not found), shows the fixture
        /// picture and then hands control to Test.
        /// </summary>
        private void Start()
        {
            BtInfo.Visible = false;
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            uploadedFW = "";
            FormR10_PLCDPSEXTRAMCOMAP.mac = "";
            Text = FormStart.moduleNAME;
            if (!StartTestRigol()) { Close(); return; }
            findpic.FIND("automat", splitContainer5.Panel2, Name);
            Test();           
        }

        /// <summary>
        /// Each pass handles one board, from scan through the steps to EndTest and the continue
        /// prompt. Only the closing prompt can leave the loop.
        /// </summary>
        private void Test()
        {
            while (true)
            {
                SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                BtInfo.Visible = false;
                uploadedFW = "";
                createprotokol();
                

                // Each step unchecks its own node and colours it by its result, so every node is
                // checked again and greyed for the next board. The designer fixes the node order:
                // 0 test runtime, 1 test project, 2 MAC, 3 label.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                //Deselect all nodes
                treeView1.SelectedNode = null;
                treeView1.Refresh();


                // Clearing the shared value first stops a scan left over from the previous board
                // being read as this board's serial if the dialog returns without a new scan.
                FormStart.qrcode = null;
                FormQRCode qrform = new FormQRCode("Načti DPS");
                qrform.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                error = false;
                // Rejects null or empty codes, all-zero codes and anything shorter than five
                // characters, such as "1234".
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000" || DPSmainserialnumber.Length < 5)
                {
                    ShowError("Načtena DPS s číslem " + DPSmainserialnumber);
                }
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena DPS s číslem " + DPSmainserialnumber + "\r\n");

                FormWhatDoNext clonform = new FormWhatDoNext("Vložte DPS", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                clonform.ShowDialog();
                // Return value 4 closes the form; the other three buttons simply continue.
                switch (FormStart.returnvalue)
                {
                    case 1: break;
                    case 2: break;
                    case 3: break;
                    case 4:
                        FormStart.work = "";
                        Close();
                        return;
                }

                #region Nahrani FW

                // A node stays checked only while nothing has failed. After a failure ShowError
                // unchecks all nodes, so the later if-tests skip the remaining steps and the board
                // goes straight to power-off and EndTest.
                if (treeView1.Nodes[0].Checked)
                {
                    NahratTestRT(treeView1.Nodes[0]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[1].Checked)
                {
                    NahratTestproject(treeView1.Nodes[1]);
                    Application.DoEvents();
                }

                // The MAC step is skipped whenever FormStart.reklamacevc holds any text.
                if (treeView1.Nodes[2].Checked & FormStart.reklamacevc == "")
                {
                    setMAC(treeView1.Nodes[2]);
                    Application.DoEvents();
                }                

                Writelog("Odpojení napájení.");
                // With mask 0xFF only the low byte of register 9 is replaced. For example, 0x0A12
                // becomes 0x0A00, and the high byte is kept.
                ModbusMaskWriteFunction(1, 9, 0xFF, 0x00);
                Writelog("Konec testu.");
                EndTest();
                Application.DoEvents();

                // The label step comes after EndTest, so the registration line that CreateLabel
                // appends to TbProtokol is not part of the protocol already uploaded.
                if (treeView1.Nodes[3].Checked)
                {
                    CreateLabel(FormStart.moduleID, treeView1.Nodes[3]);
                    Application.DoEvents();
                }
                #endregion                

                clonform = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno",
                    "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray,
                    Color.LightGray, "");
                clonform.ShowDialog();
                // 1 starts the next board. 2 and 3 close the form after setting FormStart.work to
                // "mechanical" or to an empty string. 4 leaves the loop without closing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        break;
                    case 2:
                        FormStart.work = "mechanical";
                        Close();
                        return;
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
        /// Flashes the image found by FindFWs without the -ME switch, then powers off, clears the
        /// ARP cache and waits ten seconds. The node turns green when the tool exits with 0 and red
        /// otherwise.
        /// </summary>
        private bool NahratFinalRT(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 9, 0xFF, 0x10); //programing mode and power off

            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Normal; //normalni okno
            startInfo.FileName = findsetting.FindValueOf("STlinksoftware");

            // When no firmware is found, uploadedFW is not updated and the flash uses whatever
            // slozkaFinalRT already holds.
            if(FindFWs(FormStart.moduleID))
                uploadedFW = slozkaFinalRT;

            startInfo.Arguments = " -P \"" + slozkaFinalRT + "\" 0x08000000";

            startInfo.UseShellExecute = false;        
            process.StartInfo = startInfo;
            process.Start();
            // Blocks the UI thread until the flashing tool exits, since its exit code decides the
            // result.
            process.WaitForExit();
            string exitcode = process.ExitCode.ToString();
            Writelog("Exit code: " + exitcode);

            Writelog("Odpojení napájení.");
            ModbusMaskWriteFunction(1, 9, 0xFF, 0x00); //Power off

            Process process2 = new Process();
            ProcessStartInfo startInfo2 = new ProcessStartInfo();
            startInfo2.WindowStyle = ProcessWindowStyle.Normal; //normalni okno
            startInfo2.FileName = "cmd.exe";
            // Every board answers on the same fixed IP address with a different MAC. Deleting ARP
            // entries makes the next connection resolve the new board instead of using the
            // previous board's cached MAC. The process is not awaited; the two sleeps give it time
            // to finish.
            startInfo2.Arguments = "/C arp -d";
            process2.StartInfo = startInfo2;
            process2.Start();
            Thread.Sleep(5000);
            Writelog("Vyčištění arp tabulky.");
            Thread.Sleep(5000);

            if (exitcode == "0")
            {
                Writelog("Proběhlo nahrání finálního RT");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                return true;
            }
            else
            {
                Writelog("error: Nepodařilo se nahrát finální RT." + "\n\r error code:" + exitcode);
                ShowError("Nepodařilo se nahrát finální RT.\n\r error code: " + exitcode);
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }
        }

        /// <summary>
        /// Powers supply channel 1 at 24 V, puts the fixture in bootloader mode, checks with the
        /// server that the board may be programmed, then flashes slozkaFinalRT with -ME. Afterwards
        /// it powers off and clears the ARP cache. It returns false as soon as the server refuses
        /// the board.
        /// </summary>
        private bool NahratTestRT(TreeNode node)
        {
            RIGOLDP832A.writeLine(":INST CH1");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 24");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            // The five-second pause lets the supply output settle before the fixture switches the
            // board on.
            Thread.Sleep(5000);

            ModbusMaskWriteFunction(1, 9, 0xFF, 0x12); //bootloader mode and power on

            #region "Kontrola dps v DB"
            // FindFWs must run first because it fills DPSID, which this query sends, and
            // slozkaFinalRT, which is flashed next.
            if (FindFWs(FormStart.moduleID))
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" +
                            FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" },
                            StringSplitOptions.None);
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                // Only the first reply line is checked, with Contains, in the order 1 to 6 and
                // then any error. The first match wins, so a reply holding "error;12" takes the
                // error;1 branch. Every refusal, a No to releasing the board included, returns
                // false through ShowError, so the later steps are skipped.
                if (datafromserver[0].Contains("error;1"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else if (datafromserver[0].Contains("error;2"))
                {
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] odpoved = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode +
                           "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + odpoved[0] + "\r\n");
                        // The release counts only when its reply contains OK; any other reply ends
                        // the step with false.
                        if (!(odpoved[0].Contains("OK") & odpoved[0] != null))
                        {
                            ShowError("Desku nebylo možné uvolnit k programování!" + "\r\n" + odpoved[0]);
                            return false;
                        }
                    }
                    else
                    {
                        ShowError(datafromserver[0].Replace("error;", ""));
                        return false;
                    }
                }
                else if (datafromserver[0].Contains("error;3"))
                {
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] odpoved = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode +
                           "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0].Replace("error;", "") + "\r\n");
                        if (!(odpoved[0].Contains("OK")))
                        {
                            ShowError("Desku nebylo možné uvolnit k programování!" + "\r\n" + odpoved[0]);
                            return false;
                        }
                    }
                    else
                    {
                        ShowError(datafromserver[0].Replace("error;", ""));
                        return false;
                    }
                }
                else if (datafromserver[0].Contains("error;4"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else if (datafromserver[0].Contains("error;5"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else if (datafromserver[0].Contains("error;6"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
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
            }
            else
            {
                // FindFWs has already shown its own error by this point, and ShowError acts only
                // once per board, so this message is only added when the first one was not shown.
                ShowError("Nepodařilo se nahrát testovací RT");
                return false;
            }
            #endregion

            
            uploadedFW = slozkaFinalRT;
            Writelog("Nahrávání testovacího RT...");
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Normal; //normalni okno
            startInfo.FileName = findsetting.FindValueOf("STlinksoftware");

            // Unlike NahratFinalRT, this call adds the -ME switch in front of the image path and
            // address.
            startInfo.Arguments = "-ME -P \"" + uploadedFW + "\" 0x08000000";

            startInfo.UseShellExecute = false;
            process.StartInfo = startInfo;
            process.Start();
            process.WaitForExit();
            string exitcode = process.ExitCode.ToString();
            Writelog("Exitcode: " + exitcode);
            Thread.Sleep(5000);

            Writelog("Odpojení napájení.");
            ModbusMaskWriteFunction(1, 9, 0xFF, 0x00); //Power off

            Process process2 = new Process();
            ProcessStartInfo startInfo2 = new ProcessStartInfo();
            startInfo2.WindowStyle = ProcessWindowStyle.Normal; //normalni okno
            startInfo2.FileName = "cmd.exe";
            startInfo2.Arguments = "/C arp -d";
            process2.StartInfo = startInfo2;
            process2.Start();
            Thread.Sleep(5000);
            Writelog("Vyčištění arp tabulky.");
            Thread.Sleep(5000);

            // The exit code is compared as text, so only an exact "0" counts as success.
            if (exitcode == "0")
            {
                Writelog("Proběhlo nahrání testovacího RT");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                return true;
            }
            else
            {
                Writelog("error: Nepodařilo se nahrát testovací RT." + "\n\r error code:" + exitcode + " -> Opakovat");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Nepodařilo se nahrát testovací RT.\n\r error code: " + exitcode);
                return false;
            }
        }

        /// <summary>
        /// Powers the board and pings it, making at most two attempts, then logs into the
        /// controller over SSCP and stops any running application. After waiting for Idle or
        /// Shutdown it uploads the project file named by the server to /sys/sexm and asks the
        /// controller to accept the new image.
        /// </summary>
        private bool NahratTestproject(TreeNode node)
        {
            int loop = 0;
            while (true)
            {
                loop++;
                Writelog("Připojení napájení.");
                ModbusMaskWriteFunction(1, 9, 0xFF, 0x11);//no power on
                // Ten seconds gives the controller time to bring up its IP address before the
                // ping.
                Thread.Sleep(10000); //čekat aby byla IP adresa ready 
                Ping pingSender = new Ping();
                PingReply reply2 = pingSender.Send(findsetting.FindValueOf("BoardIP"));
                if (reply2.Status == IPStatus.Success)
                {
                    Writelog("Test ping 192.168.1.10 - OK");
                    break;
                }        
                else
                {
                    Writelog("Test ping 192.168.1.10 - ERROR");
                    // Trace: on the first failed ping loop is 1, so the test runtime is flashed
                    // again and the loop repeats. On a second failure loop is 2 and the step gives
                    // up. The project node is passed in, so the reflash colours this node rather
                    // than node 0.
                    if (loop >= 2)
                    {
                        ShowError("Nebylo možné se připojit ani na druhý pokus!");
                        return false;
                    }
                    else
                    {
                        Writelog("Opakované nahrání RT...");
                        NahratTestRT(node);
                    }
                }                
            }

            

            try
            {
                #region PLCopen communication
                client.Connect(new TcpConnectionParameters("192.168.1.10", (ushort)12346, false));
                client.Login(plcAddr, "admin", "rw", "", (byte)10);
                Writelog("Proběhlo připojení a přihlášení plc.");
                #endregion
            }
            catch
            { 
                Ping pingSender1 = new Ping();
                PingReply reply = pingSender1.Send(findsetting.FindValueOf("BoardIP"));
                Writelog("Test ping 192.168.1.10");
                if (reply.Status != IPStatus.Success)
                {
                    ShowError("Nebylo možné se připojit!\r\nPřekontroluj zda je vložena správná deska");
                    return false;
                }
                Writelog("Konec testu ping 192.168.1.10");
            }
            #region Nahrani projektu
            // Stopping throws when the controller holds no project, which is normal for a fresh
            // board, so the exception is only logged.
            try
            {
                client.StopPlcApplication(plcAddr);
                Writelog("Zastavení chodu projektu.");
            }
            catch
            {
                Writelog("Nepodařilo se zastavení chodu projektu nebo neobsahuje žádný projekt.");
            }
            // Polls every 500 ms until the controller reports Idle or Shutdown, so the upload
            // never starts while an application is still running.
            WaitForState(client, plcAddr, EvaluatorState.Idle, EvaluatorState.Shutdown);

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line is used as a file path as it stands, and FileStream opens it in
            // the next step.
            string pathToPlcApp = datafromserver[0];
            Writelog("Testovací projekt : " + pathToPlcApp);

            using (FileStream xpgStream = new FileStream(pathToPlcApp, FileMode.Open))
            {
                // Streams the whole file with its length and the current UTC time as the
                // timestamp, with no cancellation.
                bool successfulSending = client.SendData(plcAddr, xpgStream, @"/sys/sexm", (uint)xpgStream.Length, DateTime.UtcNow, default(System.Threading.CancellationToken));
                    
                if (successfulSending)
                {
                    Writelog("Proběhlo nahrání projektu");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    try
                    {
                        // The accept result is only logged and its exceptions are swallowed. Once
                        // the data is sent the step returns true either way, after a four-second
                        // wait when the accept succeeds.
                        if (client.AcceptNewImage(plcAddr, false, true))
                        {
                            Writelog("AcceptNewImage - OK");
                            Thread.Sleep(4000);
                        }
                        else
                        {
                            Writelog("AcceptNewImage - ERROR");
                        }
                    }
                    catch
                    {

                    }
                    return true;
                }
                else
                {
                    Writelog("Neproběhlo nahrání projektu");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Neproběhlo nahrání projektu");
                    return false;
                }
            }
            #endregion



        }

        /// <summary>
        /// Connects, shortens the client timeouts, logs in and then looks up the board's MAC on the
        /// server. When the server has none stored it asks the server to assign one. The hex string
        /// is parsed and written to the controller, and the node is coloured by the result.
        /// </summary>
        private bool setMAC(TreeNode node)
        {
            FormR10_PLCDPSEXTRAMCOMAP.mac = "";
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", (ushort)12346, false));
                Writelog("PLC je připojené.");
                TimeSpan timeToWait = new TimeSpan(0,0, 45);
                // The 45-second timeouts stay on the shared client, so the next board's project
                // upload runs with them instead of the original 120 seconds.
                client.ChangeTimeouts(timeToWait, timeToWait);
                client.Login(plcAddr, "admin", "rw", "", (byte)10);

                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The second reply line is used and only read when it splits into exactly eight
                // fields. Otherwise mac stays empty and a new address is requested.
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka.Length == 8)
                {                   
                    if (rozdelenaradka[7] != "")
                    {
                        // The eighth field may list several addresses separated by '~'. Only the
                        // first is used, so "A~B" gives "A".
                        string[] adresses = rozdelenaradka[7].Split('~');
                        FormR10_PLCDPSEXTRAMCOMAP.mac = adresses[0];
                        Writelog("DPS: " + DPSmainserialnumber + " Již obsahuje MAC adresu: " + FormR10_PLCDPSEXTRAMCOMAP.mac);
                    }
                    else
                    {
                        FormR10_PLCDPSEXTRAMCOMAP.mac = "";
                    }

                }
                if (FormR10_PLCDPSEXTRAMCOMAP.mac == "")
                {
                    string urlAddress = "galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID;
                    // The whole reply body is taken as the address, without splitting it into
                    // lines.
                    FormR10_PLCDPSEXTRAMCOMAP.mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSmainserialnumber + " byla vygenerována nová mac adresa: " + FormR10_PLCDPSEXTRAMCOMAP.mac);
                }

                //set network address
                if (client.SetMacAddress(plcAddr, UInt64.Parse(FormR10_PLCDPSEXTRAMCOMAP.mac, System.Globalization.NumberStyles.AllowHexSpecifier)))
                {
                    Writelog("Proběhlo nastavení mac adresy: " + FormR10_PLCDPSEXTRAMCOMAP.mac);
                    Writeprotocol("MAC", "Proběhlo nastavení mac adresy: " + FormR10_PLCDPSEXTRAMCOMAP.mac, "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Neproběhlo nastavení mac adresy: " + FormR10_PLCDPSEXTRAMCOMAP.mac);
                    Writeprotocol("MAC", "Neproběhlo nastavení mac adresy: " + FormR10_PLCDPSEXTRAMCOMAP.mac, "BAD");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Neproběhlo nastavení mac adresy: " + FormR10_PLCDPSEXTRAMCOMAP.mac);
                }
                Thread.Sleep(4000);
                return true;
            }
            catch
            {
                Writelog("Nepodařilo se nastavit MAC adresu.");
                Writeprotocol("MAC", "Nepodařilo se nastavit MAC adresu." + FormR10_PLCDPSEXTRAMCOMAP.mac, "BAD");                
                ShowError("Nepodařilo se nastavit MAC adresu.");
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }
        }

       
        /// <summary>
        /// Fetches the firmware rows for the product and stores them in FormStart.FW, one row per
        /// non-empty line after the first. DPSname, DPSID, FWID and slozkaFinalRT are overwritten
        /// for each row, so the last row wins. It returns false and shows an error when no line
        /// follows the first.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                // The first line is blanked so the loop skips it, and the array has Length-1 rows
                // to match. For example, the reply "h\nrowA\n" splits into three lines, which
                // gives two rows with only row 0 filled.
                datafromserver[0] = "";
                int count = 0;
                FormStart.FW = new string[(datafromserver.Length - 1), 4];               
                foreach (string element in datafromserver)
                {
                    if (element != "")
                    {
                        // Each row needs at least seven ';' fields; the comments on the next lines
                        // name them.
                        rozdelenaradka = element.Split(';');
                        FormStart.FW[count, 0] = rozdelenaradka[4]; //katalocke cislo
                        FormStart.FW[count, 1] = rozdelenaradka[3]; //PN slave
                        FormStart.FW[count, 2] = rozdelenaradka[2].Replace("/", "\\"); //Cesta k FW
                        FormStart.FW[count, 3] = rozdelenaradka[0]; //cislo radku v PZM
                        DPSname = rozdelenaradka[6]; //nazev dps
                        DPSID = rozdelenaradka[5]; //ID osazene dps
                        FWID = rozdelenaradka[0]; //id prirazeni FW
                        // Forward slashes become backslashes and RT_BOOTLDR is appended. The first
                        // file Directory.GetFiles returns is taken, so the folder should hold
                        // exactly one image.
                        string cestaPn = rozdelenaradka[2].Replace("/", "\\") + "RT_BOOTLDR\\";
                        string[] allfiles = Directory.GetFiles(cestaPn);
                        slozkaFinalRT = allfiles[0];
                        Writelog("Nalezený FW #" + count + ": " + slozkaFinalRT);
                        count++;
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
        /// Uploads the protocol and log with the error flag. On success it shows OK and flashes
        /// register 11 twice; on failure it shows ERROR and sends the log by email.
        /// </summary>
        private void EndTest()
        {
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

                if (error == false)
                {
                    BtInfo.BackColor = System.Drawing.Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    // The mask 0xFFFF replaces the whole of register 11, so its previous bits are
                    // not kept.
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0F00); //červené zelené
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0000); //vše vypnuto
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0F00); //červené zelené
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0000); //vše vypnuto
                }
                else
                {
                    BtInfo.BackColor = System.Drawing.Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    email.SEND(Name, TbLog.Text);
                }
            }
            catch (InvalidCastException)
            {
                System.Windows.Forms.MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception exp)
            {
                System.Windows.Forms.MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Only the first call per board does anything, because error is set at the end. It blinks
        /// register 11 three times, offers to print an error label, appends the padded message to
        /// the protocol and unchecks every node so Test skips the remaining steps.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0F00); //červené zelené
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0000); //vše vypnuto
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0F00); //červené zelené
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0000); //vše vypnuto
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0F00); //červené zelené
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0000); //vše vypnuto

                FormWhatDoNext clonform = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                clonform.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1: //Tisk
                        // Padding to 130 characters keeps both Substring calls in range. A
                        // 20-character message gives line two as the message plus 40 spaces and
                        // line three as 70 spaces. Text beyond 130 characters is not printed.
                        chyba = chyba.PadRight(130, ' '); //doplneni mezerama  aby bylo dost znaku pro rozdeleni                    

                        string tisktext1 = "ERROR: ";
                        string tisktext2 = chyba.Substring(0, 60);
                        string tisktext3 = chyba.Substring(60, 70);
                        string tisktext4 = FormStart.uzivatelJmeno;
                        string tisktext5 = DateTime.Now.ToString();
                        string tisktext6 = DPSmainserialnumber;
                        string tisktext7 = DPSmainserialnumber;
                        string tisktext8 = "ERROR";                        
                        string tisktext9 = "1";
                        string tisktext10 = FormStart.printerNAME;
                        PrintLabelviamng print = new PrintLabelviamng();
                        print.Print(tisktext1, tisktext2, tisktext3, tisktext4, tisktext5, tisktext6, tisktext7, tisktext8, tisktext9, tisktext10);
                        break;
                    case 3: //Nezavírat
                        break;
                }
                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");

                //Uncheck all nodes
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }

                error = true;
            }
        }


        /// <summary>
        /// Register numbers are 1-based here and sent as register-1, so register 9 reads address 8.
        /// A failed read is only logged.
        /// </summary>
        private void ModbusReadFunction(byte address, ushort register)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            if (MODBUS.readerror == true)
            {
                Writelog("MODBUS READ ERROR! Address:" + address + " Register:" + register);
            }
        }

        /// <summary>
        /// Read-modify-write: the bits in mask are cleared, then setvalue is ORed in. For example,
        /// old value 0x1234 with mask 0xFF and setvalue 0x12 gives 0x1212. After a failed read only
        /// a full-mask write, which takes all of its value from setvalue, still goes out.
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] = (ushort)(values[0] & ~mask);
            values[0] |= setvalue;

            if (MODBUS.readerror == true)
            {
                Writelog("MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue);
                if (mask != 0xFFFF) return;
            }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror == true)
            {
                Writelog("MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue);
            }
        }

        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pic = sender as PictureBox;
            if (pic != null)
            {
                Process.Start(pic.ImageLocation);
            }
        }

        /// <summary>
        /// Polls the controller statistics every 500 ms and returns once EvalState equals the
        /// requested state; there is no timeout.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics plcStatistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStatistics);
                string msg = System.Convert.ToString(plcStatistics.EvalState);
                System.Threading.Thread.Sleep(500);
            } while (plcStatistics.EvalState != stateToWaitFor);
        }

        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics plcStatistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStatistics);
                string msg = System.Convert.ToString(plcStatistics.EvalState);
                System.Threading.Thread.Sleep(500);
            } while ((plcStatistics.EvalState != stateToWaitFor) && (plcStatistics.EvalState != stateToWaitFor2));
        }

        private void createprotokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
            TbProtokol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");
        }

        /// <summary>
        /// All steps block the UI thread, so DoEvents and the Refresh calls are what let each log
        /// line appear while a step is still running.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters so the |Status| column lines up. "FW:
        /// x" gets 65 spaces, while text of 70 characters or more gets none.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string msglog = fce + ": " + message;
            int lenght = 70 - msglog.Length;
            string stringek = msglog;
            for (int i = 0; i < lenght; i++)
            {
                stringek = stringek + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + stringek + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Registers the flashed firmware against the board on the server. Only an exact "OK;" plus
        /// serial reply counts as success, which logs it and offers the TESTED label. Any other
        /// reply shows a warning and logs the server's line.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber +
            "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID +
            "&id_firmwaru=" + FWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);


            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                if (printlabel)
                {
                    DialogResult result;
                    result = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.Yes)
                    {
                        //tisk stitku
                        string tisktext1 = "Otestovano na: " + FormStart.kazetaNAME;
                        string tisktext2 = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                        // The two Replace calls strip fixed folder prefixes so only the rest of
                        // the firmware path fits on the label.
                        string tisktext3 = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + uploadedFW.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                        string tisktext4 = FormStart.uzivatelJmeno;
                        string tisktext5 = DateTime.Now.ToString();
                        string tisktext6 = DPSmainserialnumber;
                        string tisktext7 = DPSmainserialnumber;
                        string tisktext8 = "TESTED";
                        string tisktext9 = "1";
                        string tisktext10 = FormStart.printerNAME;
                        PrintLabelviamng print = new PrintLabelviamng();
                        print.Print(tisktext1, tisktext2, tisktext3, tisktext4, tisktext5, tisktext6, tisktext7, tisktext8, tisktext9, tisktext10);
                        printlabel = true;
                        node.BackColor = Color.LightGreen;
                    }
                    else
                        node.BackColor = Color.LightGray;
                }
            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0] + "\r\n");
            }
        }

        /// <summary>
        /// Connects to the supply at the configured IP on port 5555 and checks its identity string
        /// with *IDN?. It then sets both channels to 1 A and 0 V with their outputs off, so the
        /// board stays unpowered until NahratTestRT turns channel 1 on.
        /// </summary>
        private bool StartTestRigol()
        {
            try
            {
                #region Configuration
                Writelog("Připojení zdroje.");                
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
                Thread.Sleep(100);                
                
                #endregion

                #region Sequence
                Writelog("Identifikace zdroje.");
                RIGOLDP832A.writeLine("*IDN?");
                // Any reply that does not contain the expected identity leaves the supply
                // unconfigured and returns false, as does an exception.
                if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    RIGOLDP832A.writeLine(":INST CH1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 0");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH1,OFF");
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
                    MessageBox.Show("Power source RigolDP832 not connected!");
                    return false;
                }
                #endregion
            }
            catch (Exception exp)
            {
                Writelog("Power source RigolDP832 not connected! " + exp.ToString());               
                MessageBox.Show("Power source RigolDP832 not connected!\r\n" + exp.ToString());               
                return false;
            }
           
        }
    }
}
