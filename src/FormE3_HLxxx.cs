/*
 * Runs a complete production test of one display controller board from this single form. Start
 * powers the bench supply, asks the operator to scan the main board and then calls Test, which
 * runs each checked node of the step tree in a fixed order: idle power, configuration upload,
 * project upload, clock, serial bus, and visual check followed by a factory reset. All steps share
 * the TCP client, the error flag, the scanned serial number and the server reply buffers held in
 * fields. The first ShowError call sets the error flag and unchecks every node, so the remaining
 * steps are skipped. EndTest then uploads the protocol and log and shows the result, and
 * CreateLabel registers the firmware and offers a label only when no error was raised. Everything
 * runs on the UI thread and stays responsive only through DoEvents in the logging helpers.
 */
namespace AutoTester3
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Drawing;
   using System.IO;
   using System.IO.Ports;
   using System.Text;
   using System.Threading;
   using System.Windows.Forms;
   using ESG.Drivers.SscpClient;
   using RIGOL;
   using ESG.Drivers.SscpParser;

   /// <summary>
   /// win form.
   /// </summary>
   public class FormE3_HLxxx : Form
   {
      #region Fields
      /// <summary>
      /// Holds the MAC text taken from the server record. Start and setMAC clear it at the
      /// beginning of each board, and SetConfiguration parses it as hex, so it must be filled
      /// before that call.
      /// </summary>
      public static string mac = "";
      /// <summary>
      /// Lets frmBarCode_FormClosed hand BarCodeReadEnd to Invoke, so the handler runs on the
      /// thread that owns this form.
      /// </summary>
      private delegate void BarCodeEnd();

      /// <summary>
      /// Set only by ShowError and cleared at the start of Test. EndTest uses it to pick the
      /// OK/ERROR banner and the upload flag, and CreateLabel skips registration and printing when
      /// it is set.
      /// </summary>
      private bool error = false;

      /// <summary>
      /// Filled by CH1_ReadPower in MinPowerTest; the logs label this value in watts.
      /// </summary>
      private double minpower = 0.0;
      /// <summary>
      /// One client is shared by every PLC step, with two 120-second timeouts that kontrolamac
      /// lowers to 45 seconds. Steps disconnect it freely, so each step connects and logs in again
      /// before it uses it.
      /// </summary>
      private SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), ProtocolParser.ChecksumType.Plain);
      private FindSettings findsetting = new FindSettings();
      private SendEmail email = new SendEmail();
      private FindPicture findpic = new FindPicture();
      private SendDataToServer SERVER = new SendDataToServer();

      /// <summary>
      /// Driver for the bench supply that powers the unit on channel 1. Start and StartTestRigol
      /// connect it, and MinPowerTest, resetnapajeni and EndTest switch the channel.
      /// </summary>
      private RIGOL.RIGOL_DP8xx RIGOL_DB832A = new RIGOL.RIGOL_DP8xx();
      private ushort[] values = new ushort[1];
      /// <summary>
      /// Result code of testcom. testKomunikace reads 1 as a pass, 2 to 4 as a wiring fault, 5 as
      /// no communication and 0 as not tested.
      /// </summary>
      private int com1 = 0;
      /// <summary>
      /// Serial number scanned from the main board. It keys every server request, the protocol
      /// upload and the label, and Start only runs Test when it is non-empty and not all zeros.
      /// </summary>
      private string DPSmainserialnumber = "";
      /// <summary>
      /// Sent unchanged as id_adresace in the registration request in CreateLabel; no shown code
      /// assigns it.
      /// </summary>
      private string ADDRESSID = "0";
      /// <summary>
      /// Set by FindDummyFWs to the firmware id followed by a semicolon, for example "17;".
      /// CreateLabel removes that last character before sending the id.
      /// </summary>
      private string uploadedFWID = "";
      /// <summary>
      /// Shared split buffers for server replies. Several methods overwrite them, so a value is
      /// valid only until the next SERVER.SEND call.
      /// </summary>
      string[] datafromserver;
      string[] rozdelenaradka;
      /// <summary>
      /// Persists across boards in the same session. Once the operator picks "don't print" or
      /// closes the dialog, CreateLabel stops asking for later boards as well.
      /// </summary>
      private bool printlabel = true;
      /// <summary>
      /// Unit address passed to every client call after login.
      /// </summary>
      byte plcAddr = 1;

      #endregion Fields

      #region Constructors

      public FormE3_HLxxx()
      {
         InitializeComponent();
      }

      #endregion Constructors

      #region Enums

      public enum UPLCInternalBusDriverCommand : byte
      {
         Range = 1,
         CalibrateOffset = 2,
         CalibrateSpan = 3,
         UseRangesFromWeb = 4,
         ReadAI = 5,
      }

      #endregion Enums

      #region Methods

      /// <summary>
      /// Start runs the whole multi-board session inside the Load handler. The window is therefore
      /// driven by the modal dialogs and the DoEvents calls in Writelog and Writeprotocol rather
      /// than by a normal message loop.
      /// </summary>
      private void FormMain_Load(object sender, EventArgs e)
      {
         
         Start();
      }

      private void frmBarCode_FormClosed(object sender, EventArgs e)
      {
         // Invoke runs BarCodeReadEnd synchronously on the form's own thread before this handler
         // returns.
         this.Invoke(new BarCodeEnd(BarCodeReadEnd));
      }
      private void BtUploadDriver_Click(object sender, EventArgs e)
      {
         // Launches the bootloader script through cmd START, so it runs detached in the given
         // working directory. The redirected output streams are never read here.
         Process UploadDrivewr = new Process();
         UploadDrivewr.StartInfo.FileName = "CMD.exe";
         UploadDrivewr.StartInfo.Arguments = "/c START bootlpcxpresso hid";
         UploadDrivewr.StartInfo.UseShellExecute = false;
         UploadDrivewr.StartInfo.RedirectStandardOutput = true;
         UploadDrivewr.StartInfo.RedirectStandardInput = true;
         UploadDrivewr.StartInfo.ErrorDialog = false;
         UploadDrivewr.StartInfo.CreateNoWindow = true;
         UploadDrivewr.StartInfo.RedirectStandardError = true;
         UploadDrivewr.StartInfo.WorkingDirectory = "C:/nxp/LPCXpresso_6.0.2_151/lpcxpresso/bin/Scripts/";
         UploadDrivewr.Start();
      }
      /// <summary>
      /// Accepts only a six-character barcode. It puts a header (module, serial, date) in front of
      /// the current protocol text, then writes that text on top of the per-serial text file in the
      /// folder from SAVEDATA[21]. For any other length it asks for a rescan and reopens the
      /// scanner form with this same handler attached, so the check repeats until the length fits.
      /// </summary>
      private void BarCodeReadEnd()
      {
         if (FormStart.barcode != "" & FormStart.barcode != null)
         {
            if (FormStart.barcode.Length == 6)
            {
               Writelog("Serial number: " + FormStart.barcode.ToString());

               // The new header lines go above whatever the protocol box already holds.
               string previousText = TbProtokol.Text;
               TbProtokol.Text = "Module:\t\tMXIO  \r\n";
               TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
               TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
               TbProtokol.AppendText(previousText);

               try
               {
                  string path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                  StringBuilder sb = new StringBuilder();
                  // The old file is read completely and closed before the writer opens the same
                  // path, because the StreamWriter truncates it. The newest protocol ends up
                  // first, separated from older runs by a row of "=".
                  using (StreamReader reader = new StreamReader(path))
                  {
                     sb.AppendLine(TbProtokol.Text);
                     sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                     sb.Append(reader.ReadToEnd());
                     reader.Close();
                  }
                  using (StreamWriter output1 = new StreamWriter(path))
                  {
                     output1.Write(sb.ToString());
                  }
               }
               catch
               {
                  // Reached when the read fails, for example because no file exists yet for this
                  // serial. The file is then created with just the current protocol.
                  string path2 = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                  System.IO.StreamWriter output = new StreamWriter(path2);

                  output.WriteLine(TbProtokol.Text);
                  output.Close();
               }
            }
            else
            {
               //skenovani neuspesne
               string message = "Rescan barcode! "; ;
               string caption = "Rescan barcode!";
               MessageBoxButtons buttons = MessageBoxButtons.OK;
               DialogResult result;

               // Displays the MessageBox.
               result = MessageBox.Show(message, caption, buttons);
               // Attaching frmBarCode_FormClosed again makes this method run once more after the
               // rescan form closes.
               FormBarCode FBARCODE = new FormBarCode(6);
               FBARCODE.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);

               FBARCODE.Show();
            }
         }
      }

      /// <summary>
      /// zacatek testu
      /// </summary>
      private void Start()
      {
         // Counts rejected scans across loop iterations. An empty, null or all-zero scan
         // increments it: the first and second rejects loop back to the scan prompt, and the third
         // (count 3, not below 3) closes the form.
         int naprogramovanoDPSchyba = 0;
         //tvorba kontrolniho listu
         this.Text = FormStart.moduleNAME;
         findpic.FIND("automat", splitContainer5.Panel2, this.Name);
         bool znovu = true;
         while (znovu)
         {
            // Per-board state is reset here, so nothing from the previous board's banner, firmware
            // id or MAC carries over.
            znovu = false;
            BtInfo.Visible = false;
            uploadedFWID = "";
            mac = "";
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            // Every node is re-checked and greyed, so all six steps run for each board. This
            // includes RTC and RS485, which the designer leaves unchecked.
            foreach (TreeNode i in treeView1.Nodes)
            {
               i.Checked = true;
               i.BackColor = Color.LightGray;
            }

            treeView1.SelectedNode = null;
            treeView1.Refresh();

            // ShowError is passed as the driver's error callback. Channel 1 is switched off with a
            // 0.5 s pause so the board is unpowered while the operator inserts it; StartTestRigol
            // reconnects and sets the limits afterwards.
            RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), System.Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), ShowError);
            RIGOL_DB832A.CH1_Set_OFF();
            System.Threading.Thread.Sleep(500);

            StartTestRigol();


            //ZABIJ QBP - ocko                     
            KillProcess kill = new KillProcess("qbp");

            //nacteni hlavni dps 
            FormStart.qrcode = null;
            FormQRCode FQR = new FormQRCode("Vlož displej do fixtury a načti základní DPS");
            FQR.ShowDialog();

            DPSmainserialnumber = FormStart.qrcode;
            // The ?? "" guard avoids a null reference; PadLeft only affects the displayed text,
            // turning "123" into "000123".
            TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");

            if (DPSmainserialnumber != "" & DPSmainserialnumber != null & DPSmainserialnumber != "000000")
            {
               Test();
            }
            else
            {
               naprogramovanoDPSchyba++;

               if (naprogramovanoDPSchyba < 3)
               {
                  // continue skips the what-next dialog and goes straight back to a new scan.
                  znovu = true;
                  continue;
               }
               else
               {
                  this.Close();
                  return;
               }
            }

            // FormStart.returnvalue reports the pressed button: 1 for "program another", 3 for
            // "close window", 4 for "don't close"; 2 also closes but sets work to "mechanical".
            FormWhatDoNext nextstep = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            nextstep.ShowDialog();

            //---vyhodnoceni returnvalue v podminkach
            switch (FormStart.returnvalue)
            {
               // Case 1 clears the reject count and sets znovu, so this loop scans another board.
               case 1:
                  naprogramovanoDPSchyba = 0;
                  znovu = true;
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

            // This chain reads returnvalue again; a value of 1 sets znovu, so this loop scans
            // another board.
            if (FormStart.returnvalue == 1)
            {
               znovu = true;
            }
            else if (FormStart.returnvalue == 2)
            {
               FormStart.work = "mechanical";
               this.Close();
            }
            else if (FormStart.returnvalue == 3)
            {
               FormStart.work = "";
               this.Close();
            }
            else if (FormStart.returnvalue == 4)
            {
               FormStart.work = "";
            }
         }
      }

      /// <summary>
      /// spousti postupne jednotliva mereni
      /// </summary>
      private void Test()
      {
         SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

         treeView1.SelectedNode = null;
         // error must be cleared before the first step, because ShowError shows its dialog and
         // unchecks the nodes only while error is still false.
         error = false;
         #region minpower test
         // Node indices are fixed by the designer order: 0 power, 1 configuration, 2 project, 3
         // RTC, 4 RS485, 5 HW. Reordering the tree changes which step runs here.
         if (treeView1.Nodes[0].Checked)
         {
            MinPowerTest(treeView1.Nodes[0]);
            Application.DoEvents();
         }
         #endregion

         #region nahraní konfigurace
         if (treeView1.Nodes[1].Checked)
         {
            // The order matters. FindDummyFWs fills uploadedFWID for CreateLabel, setMAC connects
            // and writes the MAC, and resetnapajeni power-cycles and reconnects before
            // uploadConfiguration reconnects once more and sends the file.
            FindDummyFWs(FormStart.moduleID);
            setMAC(treeView1.Nodes[1]);
            resetnapajeni();
            uploadConfiguration();
         }
         #endregion

         #region upload projektu
        if (treeView1.Nodes[2].Checked)
         {
            uploadProject();
            // uploadProject ends by logging out and disconnecting. The power cycle here restarts
            // the unit and logs in again, so the RTC step starts with a connected client.
            resetnapajeni();
         }
         #endregion

         #region nastaveni datumu/času
         if (treeView1.Nodes[3].Checked)
         {
            RTC(treeView1.Nodes[3]);
         }
         #endregion



         #region prenos a porovnani dat s RS485
         if (treeView1.Nodes[4].Checked)
         {
            testKomunikace(treeView1.Nodes[4]);
            Application.DoEvents();
         }
         #endregion

         #region Test HW
         if (treeView1.Nodes[5].Checked)
         {
            // FinalniNastaveni runs only when the HW node is still checked. Once ShowError has
            // unchecked the nodes, the factory reset is skipped along with the remaining tests.
            TESTHW(treeView1.Nodes[5]);
            FinalniNastaveni();
         }
         #endregion


         // EndTest and CreateLabel run whether or not a step failed; CreateLabel checks the error
         // flag itself.
         EndTest();

         Application.DoEvents();
         CreateLabel(FormStart.moduleID);
         Application.DoEvents();
      }

      /// <summary>
      /// ukonceni testu, zapis hodnot do souboru a ulozeni souboru
      /// </summary>
      private void EndTest()
      {
         FormWhatDoNext whatnext;
         try
         {

            // Protocol and log are uploaded before the supply is switched off, tagged with the
            // error flag of this run.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

            //---rigol vypnuti proudu
            RIGOL_DB832A.CH1_Set_OFF();
            Writelog("Power source OFF");
            // The channel is switched off with a one-second pause before Unlock is called on the
            // driver.
            System.Threading.Thread.Sleep(1000);
            RIGOL_DB832A.Unlock();
            //---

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
               // A failed board also sends the full log by email under this form's Name.
               email.SEND(this.Name, TbLog.Text);
            }
         }
         catch (System.InvalidCastException)
         {
            MessageBox.Show("Resource selected must be a message-based session");
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.Message);
         }

         if (error)
         {
            whatnext = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, "");
            whatnext.ShowDialog();
         }
         else
         {
            whatnext = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen, "");
            whatnext.ShowDialog();
         }
         whatnext.Close();
      }

      
      private bool setMAC(TreeNode node)
      {
         // The MAC is cleared first, so a record without a usable MAC leaves it empty.
         mac = "";
         //=====================konfigurace DPS s numerem z vyrobniho cisla DPS
         try
         {
           // Connects and logs in before the server lookup, because SetMacAddress needs a
           // logged-in session.
           client.Connect(new TcpConnectionParameters("192.168.1.10", 12346,false));
            Writelog("PLC je připojené.");
            client.Login(plcAddr, "admin", "rw");
            Writelog("Login OK.");
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
            //nacteni MAC z managementu
            Writelog("Data z managementu: " + datafromserver[1]);

            // A record with a field count other than eight, or an empty field 7, still returns
            // true. In that case mac stays empty and the node keeps its check and colour.
            if ((rozdelenaradka.Length == 8) && (rozdelenaradka[7] != ""))
            {
               string[] mac1 = rozdelenaradka[7].Split(new char[] { '~' });
               // An entry containing "RF" marks the run as failed through ShowError, and no MAC is
               // written.
               if (mac1[0].Contains("RF"))
               {
                  ShowError("Chybí MAC adresa z předchozího testu!");
               }
               else
               {
                  mac = mac1[0];
                  Writelog("DPS: " + DPSmainserialnumber + " Již obsahuje MAC adresu: " + mac);
                  client.SetMacAddress(plcAddr, ulong.Parse(mac, System.Globalization.NumberStyles.AllowHexSpecifier));
                  Writelog("Proběhlo nastavení mac adresy: " + mac);
                  node.Checked = false;
                  node.BackColor = Color.LightGreen;
               }
            }
            return true;
         }
         catch
         {
            Writelog("Nepodařilo se nastavit MAC!");
            ShowError("Nepodařilo se nastavit MAC!");
            node.Checked = false;
            node.BackColor = Color.Red;
            return false;
         }
      }
      
      private bool resetnapajeni()
      {
         Writelog("Čekám 5s");
         // Waits five seconds before disconnecting. A failed disconnect goes through ShowError and
         // so fails the whole run.
         System.Threading.Thread.Sleep(5000);

         //---odhlaseni a odpojeni od plc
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
         //--


         RIGOL_DB832A.CH1_Set_OFF();
         Writelog("Vypnutí napájení k modulu");

         //  vyčištění ARP tabulky
         Process p = new Process();
         ProcessStartInfo psi = new ProcessStartInfo();
         psi.WindowStyle = ProcessWindowStyle.Normal;
         psi.FileName = "cmd.exe";
         psi.Arguments = "/C arp -d";
         p.StartInfo = psi;
         p.Start();

         Writelog("Vyčištění arp tabulky.");

         Writelog("Čekám 3s");
         // Timing of the cycle: 3 s with power off, then 15 s of boot time before reconnecting.
         // With the 5 s wait above, one call takes at least 23 s.
         System.Threading.Thread.Sleep(3000);
         RIGOL_DB832A.CH1_Set_ON();
         Writelog("Zapnutí napájení k modulu");
         System.Threading.Thread.Sleep(15000);
         Writelog("Start up - OK");

         //---------Připojení a login na PLC
         try
         {
            // A failed reconnect is only logged. The method returns true in every case, so callers
            // cannot detect it.
            client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
            client.Login(plcAddr, "admin", "rw");
            Writelog("Proběhlo připojení a přihlášení plc.");
         }
         catch
         {
            Writelog("Připojení a přihlášení plc selhalo.");
         }
          return true;
         }

         private bool kontrolamac(TreeNode node)
         {
            Writelog("tady 1");
             // Sends a request to clear every MAC stored on the server for this board before
             // connecting.
             datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u MainDPS " + DPSmainserialnumber);
            Writelog("tady 2");
            //---------Připojení na PLC
             try
            {
            // A failed connection is reported through ShowError and ends the check with false
            // before any discovery runs.
            client.Connect(new TcpConnectionParameters("192.168.1.10", 12346,false));//v5
            Writelog("Proběhlo připojení plc.");
         }
         catch
         {
            Writelog("Nebylo možné se připojit!");
            ShowError("Nebylo možné se připojit!");
            return false;
         }

         Writelog("tady 3");
         // Lowers both client timeouts from 120 s to 45 s for the rest of the session.
         client.ChangeTimeouts(new TimeSpan(0, 0, 0, 45), new TimeSpan(0, 0, 0, 45));
         Writelog("tady 4");
        
            client.Login(plcAddr, "admin", "rw");
         Writelog("Proběhlo přihlášení plc.");

         List<System.Net.IPAddress> localAddresses = GetLocalAddresses();

            List<PlcBasicInfo> savedPlcList =null;
         System.Threading.Thread.Sleep(5000);

         // Runs device discovery once for each active IPv4 address of the PC. Each call receives
         // the list returned by the previous interface.
         for (int i = 0; i < localAddresses.Count; i++)
         {
            UdpConnectionParameters connectionParameters = new UdpConnectionParameters("", 8010, localAddresses[i].ToString());//v5
            var udpClient = new SharkUdpClient(1500,TimeSpan.FromMilliseconds(1000),TimeSpan.FromMilliseconds(1000));//v5

            udpClient.Connect(connectionParameters);//v5
            savedPlcList = udpClient.GetDevices("admin", "rw",savedPlcList);//v5
            udpClient.Disconnect();
         }
         // The expected MAC comes back as 12 lowercase hex digits, or as a dashed marker string
         // after ShowError has run. The marker contains spaces and dashes, so it cannot appear
         // inside a hex serial.
         string ma = vycti_mac_ze_systemu(DPSmainserialnumber);

         //zjistení jestli je modul na 192....

         for (int i = 0; i < savedPlcList.Count; i++)
         {
            string serNuberPlc = savedPlcList[i].SerialNumber.ToString("x") ?? "";
            Writelog(savedPlcList[i].SerialNumber.ToString("x").PadLeft(16,'0'));
               // A device matches when its endpoint text contains the unit's IP and its serial, as
               // lowercase hex left-padded with zeros to 16 digits, contains the expected MAC. For
               // example, a serial whose hex form is "11aabb" becomes "000000000011aabb" before
               // the substring check.
               if ((savedPlcList[i].EndPoint?.ToString() ?? "").Contains("192.168.1.10") && (savedPlcList[i].SerialNumber.ToString("x").PadLeft(16, '0') ?? "").Contains(ma.ToLower()))
               {
                  
                  
                  Writelog("mac adresa vyčtena z plc na adrese 192.168.1.10 s mac: " + ma);
                  Writeprotocol("MAC", "Adresa " + ma + " nastavena a vyčtena", "OK");
                  node.Checked = false;
                  node.BackColor = Color.LightGreen;
                  return true;
               }
         }

         // Reached when no discovered device matches. The node turns red and ShowError fails the
         // run.
         Writelog("Nepodařilo se nastavit mac adresu " + ma);
         Writeprotocol("MAC", "Adresa nenastavena!", "ERROR");
         ShowError("Nepodařilo se nastavit mac adresu");
         node.BackColor = Color.Red;
         return false;
      }

      private bool uploadProject()
      {
         //---------odpojení plc

         try
         {
            // Dropping any existing session first means the Connect below starts from a known
            // state; errors are ignored here.
            client.Disconnect();
         }
         catch
         { }
         //---------Připojení na PLC
         try
         {
            client.Connect(new TcpConnectionParameters("192.168.1.10", 12346,false));//v5
            
            client.Login(plcAddr, "admin", "rw");
            
            Writelog("Proběhlo připojení a přihlášení plc.");
         }
         catch
         {
            Writelog("Připojení a přihlášení plc selhalo.");
         }

         //=======stop aplikace
         try
         {
            client.StopPlcApplication(plcAddr);
            Writelog("zastavení chodu RT");
            // WaitForState polls until the runtime reports Stopped, with no time limit.
            WaitForState(client, plcAddr, EvaluatorState.Stopped);
         }
         catch (Exception ex)
         {
            Writelog ("nezastavil se RT" + ex.Message.ToString());
         }
         //=======

         //nacteni params na serveru - kde jsou ulozeny projekty v PLC
         datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
         Writelog("Testovací projekt - parametr 73: " + datafromserver[0]);

         //---pokud nalezne jednotlive soubory pro upload
         if (!datafromserver[0].Contains("error"))
         {
            string sourceFile = datafromserver[0];
            Writelog("Byl nalezen testovací projekt " + sourceFile);

            //-----upload projektu

            try
            {
               using (FileStream filestream = new FileStream(sourceFile, FileMode.Open))
               {
                  Writelog("Nahrávání projektu...");
                  // Sends the whole file to the unit's system path with its length and the current
                  // UTC time, then pauses 2 s before accepting the image.
                  client.SendData(plcAddr, filestream, "/sys/sexm", (uint)filestream.Length, DateTime.UtcNow);
                  Thread.Sleep(2000);
                  Writelog("Proběhlo nahrání projektu");
               }
            }
            catch (Exception ex)
            {
               Writelog("Neproběhlo nahrání projektu!" + ex.Message.ToString());
               ShowError("Neproběhlo nahrání projektu!");
               return false;
            }
            //-----
            try
            {
               client.AcceptNewImage(plcAddr, false, true);
               Writelog("Byl akceptován nový image");
            }
            catch (Exception ex)
            {
               Writelog("Nebyl akceptován nový image" + ex.Message.ToString());
            }

            try
            {
               // Sequence: wait for Stopped, start in commissioning mode, wait for
               // RunInSimulation, create the boot project, then wait 45 s before logging out and
               // disconnecting. A failure anywhere here fails the run through ShowError, while
               // true still means only that the file itself was sent.
               WaitForState(client, plcAddr, EvaluatorState.Stopped);
               Thread.Sleep(500);
               client.StartPlcApplication(plcAddr, RunMode.Commissioning, false, false);
               Writelog("Set commissioning mode.");
               WaitForState(client, plcAddr, EvaluatorState.RunInSimulation);
               Writelog("Run commissioning mode.");
               client.CreateBootProject(plcAddr, 0);
               Writelog("Vytváření boot projektu");

               Writelog("Čekání 45s");
               System.Threading.Thread.Sleep(45000); //nutná doba pro zabotování projektu


               client.Logout(plcAddr);
               client.Disconnect();
               Writelog("Odpojení.");
            }
            catch
            {
               Writelog("Nepodařilo se spustit a nastavit boot projekt.");
               ShowError("Nepodařilo se spustit a nastavit boot projekt.");
            }
            return true;
         }
         else
         {
            Writelog("Nebyl nalezen testovací projekt " + datafromserver[0]);
            ShowError("Nebyl nalezen testovací projekt " + datafromserver[0]);
            return false;
         }
      }
      private bool uploadConfiguration()
      {
         //---------odpojení plc

         try
         {
            // Follows the same disconnect, connect, login and stop sequence as uploadProject, but
            // reads product parameter 140 and writes to the display configuration path.
            client.Disconnect();
         }
         catch
         { }
         //---------Připojení na PLC
         try
         {
            client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));//v5
            
            client.Login(plcAddr, "admin", "rw");

            Writelog("Proběhlo připojení a přihlášení plc.");
         }
         catch
         {
            Writelog("Připojení a přihlášení plc selhalo.");
         }

         //=======stop aplikace
         try
         {
            client.StopPlcApplication(plcAddr);
            Writelog("zastavení chodu RT");
            WaitForState(client, plcAddr, EvaluatorState.Stopped);
         }
         catch (Exception ex)
         {
            Writelog("nezastavil se RT" + ex.Message.ToString());
         }
         //=======

         //nacteni params na serveru - kde jsou ulozeny projekty v PLC
         datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=140", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
         Writelog("konfigurace HMI - parametr 140: " + datafromserver[0]);

         //---pokud nalezne jednotlive soubory pro upload
         if (!datafromserver[0].Contains("error"))
         {
            string sourceFile = datafromserver[0];
            Writelog("Byla nalezena konfigurace HMI " + sourceFile);

            //-----upload projektu

            try
            {
               using (FileStream filestream = new FileStream(sourceFile, FileMode.Open))
               {
                  Writelog("Nahrávání konfigurace HMI...");
                  // The 15 s pause after sending is taken before the method reports success;
                  // unlike uploadProject, no image accept or boot project step follows.
                  client.SendData(plcAddr, filestream, "/d/hmi/gui/gui.bin", (uint)filestream.Length, DateTime.UtcNow);
                  Thread.Sleep(15000);
                  Writelog("Proběhlo nahrání konfigurace HMI");
                  return true;
               }
            }
            catch (Exception ex)
            {
               Writelog("Neproběhlo nahrání konfigurace HMI!" + ex.Message.ToString());
               ShowError("Neproběhlo nahrání konfigurace HMI!");
               return false;
            }
         }
         // Reached only when the server reply contains "error"; the message text reuses the
         // project wording.
         Writelog("Nebyl nalezen testovací projekt " + datafromserver[0]);
         ShowError("Nebyl nalezen testovací projekt " + datafromserver[0]);
         return false;
      }
      /// <summary>
      /// Only the first error of a run does anything. Later calls are ignored completely, including
      /// their log and protocol lines, because error is already true.
      /// </summary>
      private void ShowError(string chyba)
      {
         if (!error)
         {
            FormWhatDoNext FWDN = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
            FWDN.ShowDialog();

            // Button 1 prints an error label and button 3 skips printing; any other result just
            // records the error.
            switch (FormStart.returnvalue)
            {
               case 1:
                  // Padding to 130 characters keeps both Substring calls in range. A 20-character
                  // message gives a first line of the message plus 40 spaces and a second line of
                  // 70 spaces, and anything past 130 characters is cut off.
                  chyba = chyba.PadRight(130, ' ');
                  string ID1 = "ERROR: ";
                  string txt1 = chyba.Substring(0, 60);
                  string txt2 = chyba.Substring(60, 70);
                  string pracovnik = FormStart.uzivatelJmeno;
                  string kdy = DateTime.Now.ToString();
                  string sn = DPSmainserialnumber;
                  string sn2 = DPSmainserialnumber;
                  string status = "ERROR";
                  string print = "1";
                  string printerserver = FormStart.printerNAME;

                  SERVER.Print(ID1, txt1, txt2, pracovnik, kdy, sn, sn2, status, print, printerserver);
                  break;
               case 3:
                  break;



            }
            Writeprotocol("ERROR", chyba, "ERROR");
            Writelog("ERROR " + chyba);
            // Unchecking every node makes Test skip all remaining steps, including the final reset
            // inside the HW step.
            foreach (TreeNode i in treeView1.Nodes)
            {
               i.Checked = false;
            }

            error = true;
         }
      }

      private bool FindDummyFWs(string moduleid)
      {
         datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
         //zjistí počet radků
         if (datafromserver.Length > 1)
         {
            //smazeme nultej radek;
            datafromserver[0] = "";
            int n = 0;
            // FormStart.FW is sized to one row per reply line after the header, with four columns;
            // this method does not fill it.
            FormStart.FW = new string[datafromserver.Length - 1, 4];
            foreach (string radka in datafromserver)
            {

               if (radka != "")
               {
                  rozdelenaradka = radka.Split(new char[] { ';' });
                  if (rozdelenaradka[4] == "U99")
                  {
                     uploadedFWID = (rozdelenaradka[0] + ";");
                     Writelog("Nalezený dummy FW #" + n.ToString() + ": " + (rozdelenaradka[2].Replace(" / ", "\\")));
                  }

                  n++;
               }
            }
            if (uploadedFWID == "")
            {
               ShowError("Nebyl nalezen žádný FW!" +
                  "\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
               return false;
            }
            return true;
         }
         else
         {
            ShowError("Nebyl nalezen žádný FW!" +
               "\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
            return false;
         }
      }

      /// <summary>
      /// Reads the same eight-field record as setMAC and returns the first "~" entry of field 7 in
      /// lowercase, but only if it has exactly 12 characters. In every other case it logs the
      /// reason, calls ShowError and returns a dashed marker string.
      /// </summary>
      private string vycti_mac_ze_systemu(string SNdeskaSmac)
      {
         string wait_mac = "  -------------------- mac adresa nevyctena ze systemu  ------------------ ";
         datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

         rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
         if (rozdelenaradka.Length == 8)
         {
            if (rozdelenaradka[7] != "")
            {
               string[] mac = rozdelenaradka[7].Split(new char[] { '~' });
               wait_mac = mac[0];
               Writelog("DPS: " + SNdeskaSmac + " Obsahuje MAC adresu: " + wait_mac);
               if (wait_mac.Length == 12)
               {
                  return wait_mac.ToLower();
               }
               else
               {
                  Writelog("DPS: " + SNdeskaSmac + " obsahuje mac adresu ve špatném formátu( " + wait_mac.ToLower() +" ) !!!!!");
               }
            }
            else
            {
               Writelog("DPS: " + SNdeskaSmac + " nemá přiřazenou mac !!!!!");
            }
         }
         else
         {
            Writelog("DPS: " + SNdeskaSmac + " - chybně vyčtený data!!!!!");

         }
         ShowError("mac adresa nevyctena ze systemu:");
         return "---------------------- mac adresa nevyctena ze systemu  -------------------";
      }

      private void StartTestRigol()
      {

         // Connects again with the same settings as Start, then waits 100 ms before asking the
         // instrument for its identity.
         RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), System.Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), ShowError);
          
         System.Threading.Thread.Sleep(100);
         string IDRigol;
         RIGOL_DB832A.GetIDN(out IDRigol);

         // Channel 1 is configured only when the identity string names the DP832A: a 1 A current
         // limit and 24 V, with 100 ms between commands, and the output left off. Otherwise a
         // message box appears and the run continues without these limits.
         if (IDRigol.Contains("RIGOL TECHNOLOGIES,DP832A"))
         {
            Writelog("Power source RigolDP832 connected!");
            RIGOL_DB832A.CH1_SetCurrent(1.000);
            System.Threading.Thread.Sleep(100);
            RIGOL_DB832A.CH1_SetVoltage(24.000);
            System.Threading.Thread.Sleep(100);
            RIGOL_DB832A.CH1_Set_OFF();
         }
         else
         {
            Writelog("Power source RigolDP832 not connected!");
            MessageBox.Show("Power source RigolDP832 not connected!");
         }
      }

      private void OpenPictures(object sender, EventArgs e)
      {
         PictureBox pb = sender as PictureBox;
         if (pb != null)
         {
            // Opens the clicked picture's file with the program Windows associates with its type.
            Process.Start(pb.ImageLocation);
         }
      }

      /// <summary>
      /// Polls the unit's statistics every 500 ms until the evaluator reports the requested state.
      /// There is no time limit, so a unit that never reaches the state blocks the UI thread, and
      /// exceptions from GetPlcStatistics reach the caller.
      /// </summary>
      public void WaitForState(
         SharkTcpClient client,
         byte plcAddr,
         EvaluatorState stateToWaitFor)
      {
         PlcStatistics stat;
         do
         {
            client.GetPlcStatistics(plcAddr, out stat);
            String state = Convert.ToString(stat.EvalState);
            System.Threading.Thread.Sleep(500);
         }
         while (stat.EvalState != stateToWaitFor);
      }
      /// <summary>
      /// Same polling as the single-state overload, but it stops as soon as either of the two
      /// states is reported.
      /// </summary>
      public void WaitForState(
         SharkTcpClient client,
         byte plcAddr,
         EvaluatorState stateToWaitFor,
         EvaluatorState stateToWaitFor2)
      {
         PlcStatistics stat;
         do
         {
            client.GetPlcStatistics(plcAddr, out stat);
            String state = Convert.ToString(stat.EvalState);
            System.Threading.Thread.Sleep(500);
         }
         while (stat.EvalState != stateToWaitFor && stat.EvalState != stateToWaitFor2);
      }

      /// <summary>
      /// Each line is stamped with local time. DoEvents lets the form repaint during long blocking
      /// steps, but it can also dispatch other pending UI events in the middle of a step.
      /// </summary>
      private void Writelog(string message)
      {
         TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
         Application.DoEvents();
         TbLog.Refresh();
      }

      /// <summary>
      /// Pads "fce: message" with spaces to 70 characters so the "|status|" column lines up in the
      /// monospaced protocol box. Text already 70 characters or longer gets no padding, because
      /// pocet is then zero or negative.
      /// </summary>
      private void Writeprotocol(string fce, string message, string Status)
      {
         string first = fce + ": " + message;
         int pocet = 70 - first.Length;
         string protokol = first;
         for (int i = 0; i < pocet; i++)
         {
            protokol = protokol + " ";
         }
         TbProtokol.AppendText(DateTime.Now.ToString() + " " + protokol + "|" + Status + "|\r\n");
         Application.DoEvents();
      }
      /// <summary>
      /// Collects every IPv4 unicast address of each interface whose status is Up. kontrolamac runs
      /// discovery once per address.
      /// </summary>
      private static List<System.Net.IPAddress> GetLocalAddresses()
      {
         List<System.Net.IPAddress> localAddresses = new List<System.Net.IPAddress>();

         foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
         {
            if (ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
            {
               foreach (var ip in ni.GetIPProperties().UnicastAddresses)
               {
                  if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                     localAddresses.Add(ip.Address);
               }
            }
         }
         return localAddresses;
      }
      
      private int testcom(int port, string com)
      {
         int sendReceiveCmd;
         int byteBuffer;
         string hex;

        
         String myPortName;
         myPortName = com;

         
         // Opens the port from the setting at 9600 baud, 8 data bits, no parity and 1 stop bit,
         // with a 12 s read timeout. An open failure is logged and returns 5 (no communication).
         SerialPort serialPort1 = new SerialPort(); ;

         if (!serialPort1.IsOpen)
         {
            try
            {
               serialPort1.PortName = myPortName;
               serialPort1.BaudRate = 9600;
               serialPort1.DataBits = 8;
               serialPort1.Parity = Parity.None;
               serialPort1.StopBits = StopBits.One;
               serialPort1.WriteBufferSize = 30000;
               serialPort1.Close();
               serialPort1.Open();
               serialPort1.DiscardOutBuffer();
               serialPort1.DiscardInBuffer();
               serialPort1.ReadTimeout = 12000;
               
               Writelog("Pripojen "+com);
            }
            catch
            {
               Writelog("Nepodarilo se pripojit " + com);
               return 5;
            }
         }
         else
         {
            serialPort1.Close();
            serialPort1.Open();
         }

         // Whatever is already waiting in the receive buffer is read here, so it is not matched
         // against the request patterns below.
         string serialdata = serialPort1.ReadExisting();
         sendReceiveCmd = 5;     // zadna z predlozek

         // Each received byte is appended as two uppercase hex digits. Reading stops once one of
         // the four request patterns is present and at least 16 hex digits (8 bytes) have arrived.
         // A read timeout also ends the loop, with result 5.
         string CMDread = "";
         //cteni napocitanych peteprijmovacek
         do
         {
            try
            {
               byteBuffer = serialPort1.ReadByte();
               hex = String.Format("{0:X2}", byteBuffer);
               CMDread = CMDread + hex;
            }
            catch
            {
               sendReceiveCmd = 5;     //neni co precist
               break;
            }

         } while ((CMDread.IndexOf("0103000A", 0) <= -1 || CMDread.Length < 16) && (CMDread.IndexOf("0103000B", 0) <= -1 || CMDread.Length < 16) && (CMDread.IndexOf("0103000C", 0) <= -1 || CMDread.Length < 16) && (CMDread.IndexOf("0103000D", 0) <= -1 || CMDread.Length < 16));
         byte[] sendData;
         // Each matching pattern sends its fixed 7-byte reply and sets a code from 1 to 4. If
         // several patterns are present, the replies go out in this order and the last match
         // decides the code.
         if (CMDread.IndexOf("0103000A", 0) > -1)
         {
            sendData = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
            serialPort1.Write(sendData, 0, sendData.Length);
            sendReceiveCmd = 1;
         }
         if (CMDread.IndexOf("0103000B", 0) > -1)
         {
            sendData = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
            serialPort1.Write(sendData, 0, sendData.Length);
            sendReceiveCmd = 2;
         }
         if (CMDread.IndexOf("0103000C", 0) > -1)
         {
            sendData = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xf8, 0x45 };
            serialPort1.Write(sendData, 0, sendData.Length);
            sendReceiveCmd = 3;
         }
         if (CMDread.IndexOf("0103000D", 0) > -1)
         {
            sendData = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x04, 0xb9, 0x87 };
            serialPort1.Write(sendData, 0, sendData.Length);
            sendReceiveCmd = 4;
         }
         Writelog("Odeslána odpověď po RS485: "+sendReceiveCmd);
         serialPort1.Close();
         Writelog("Odpojen "+com);

         return sendReceiveCmd;
      }

      /// <summary>
      /// The node is painted green before measuring and turned red only on failure. The channel is
      /// switched on for 10 s so the reading is taken after start-up.
      /// </summary>
      private void MinPowerTest(TreeNode node)
      {
         node.BackColor = Color.LightGreen;
         RIGOL_DB832A.CH1_Set_ON();
         System.Threading.Thread.Sleep(10000);
         RIGOL_DB832A.CH1_ReadPower(ref minpower);

         double minPOWER = 1;
         double maxPOWER = 3.5;

         // The check is strict on both ends: 2.4 W passes, while exactly 1 W or 3.5 W fails.
         if (minpower > minPOWER & minpower < maxPOWER)
         {
            Writelog("Min power(24V DC):  " + minpower.ToString() + "W, je v rozsahu od " + minPOWER.ToString() + "W do " + maxPOWER.ToString() + "W");

            Writeprotocol("PWR", "Min power (24V DC): " + minpower.ToString() + "W", "OK");
            node.BackColor = Color.LightGreen;
         }
         else
         {
            Writelog("Min power(24V DC):  " + minpower.ToString() + "W, není v rozsahu od " + minPOWER.ToString() + "W do " + maxPOWER.ToString() + "W");

            Writeprotocol("PWR", "Min power (24V DC): " + minpower.ToString() + "W", "ERROR");
            ShowError("Min power (24V DC):  " + minpower.ToString() + "W" + "\t\t|BAD|");
            node.BackColor = Color.Red;
         }
         node.Checked = false;
      }

      /// <summary>
      /// Works like RTC, but without the power cycle between writing and reading the clock. A
      /// mismatch is only logged here and does not call ShowError. It ends by starting the
      /// commissioning run and returns the constant 130.
      /// </summary>
      private int nastavitDatum(TreeNode node)
      {
         // The reference time is taken before connecting, so the one-minute tolerance below covers
         // the time spent on connecting, writing and waiting.
         DateTime time1 = DateTime.UtcNow;

         DateTime readedtime;
         

         try
         {
            readedtime = client.GetPlcUtcRtc(plcAddr);
            Writelog("Před nahráním času UTC." + readedtime.ToString());
         }
         catch { }
         //---------Připojení a login na PLC
         try
         {
            
            client.Connect(new TcpConnectionParameters("192.168.1.10", 12346,false));//v5
            
            client.Login(plcAddr, "admin", "rw");

            Writelog("Proběhlo připojení a přihlášení plc.");
         }
         catch
         {
            Writelog("Připojení a přihlášení k PLC se nezdařilo!");
         }

         // This first write is outside any try, so a failure here leaves the method with an
         // exception before the logged second write.
         client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow.ToUniversalTime());

         try
         {
            
            client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow.ToUniversalTime());
            Writelog("Proběhlo zapsání času." + DateTime.UtcNow.ToUniversalTime().ToString());
         }
         catch
         {
            Writelog("Nastavení času se nezdařilo!");
            node.BackColor = Color.Red;
         }
         Thread.Sleep(1000);


         
         readedtime = client.GetPlcUtcRtc(plcAddr);

         try
         {
            
            readedtime = client.GetPlcUtcRtc(plcAddr);
            Writelog("Proběhlo vyčtení času UTC." + readedtime.ToString());
            Writelog("aktuální pc  čas UTC." + DateTime.UtcNow.ToUniversalTime().ToString());
            node.BackColor = Color.LightGreen;
            Writeprotocol("RTC", "Nastavení času", "OK");
         }
         catch
         {
            Writelog("Přečtení času se nezdařilo!");
            Writeprotocol("RTC", "Vyčtení času", "ERROR");
            node.BackColor = Color.Red;
         }

         // Passes when year, month, day and hour are equal and the minute is equal or one higher.
         // For example, a reference of 10:15:30 with a read-back of 10:16:02 passes, while 10:17
         // fails.
         if (
            readedtime.Year == time1.Year &&
            readedtime.Month == time1.Month &&
            readedtime.Day == time1.Day &&
            readedtime.Hour == time1.Hour &&
            (readedtime.Minute == time1.Minute || readedtime.Minute == time1.Minute + 1)
            )
         {
         }
         else
         {
            Writelog("Vyčtený čas neodpovídá nastavenému!");
            Writeprotocol("RTC", "Nastavení času", "ERROR");
         }

         Thread.Sleep(500);
         client.StartPlcApplication(plcAddr, RunMode.Commissioning, false, false);
         WaitForState(client, plcAddr, EvaluatorState.RunInSimulation);
         node.Checked = false;
         return 130;
      }
      /// <summary>
      /// Connects, stops the runtime, waits for Stopped, resets the unit to factory defaults, logs
      /// out and disconnects, then waits 20 s. Failures are only logged, so this step never marks
      /// the board as failed.
      /// </summary>
      private void FinalniNastaveni()
      {
         //---------Připojení a login na PLC
         try
         {
            
            client.Connect(new TcpConnectionParameters("192.168.1.10", 12346,false));//v5
            
            client.Login(plcAddr, "admin", "rw");
            
            Writelog("Proběhlo připojení a přihlášení plc.");
         }
         catch
         {
            Writelog("Nepodařilo se připojit a přihlásit plc.");
         }

         //=======stop aplikace
         try
         {
            client.StopPlcApplication(plcAddr);
            Writelog("zastavení chodu RT");
            WaitForState(client, plcAddr, EvaluatorState.Stopped);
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
            System.Threading.Thread.Sleep(20000);
            
            Writelog("Proběhlo smazání projektu.");
         }
         catch
         {
            Writelog("Nepodařilo se smazat projekt.");
         }
         //=======
      }

      private void CreateLabel(string idvyrobku)
      {
         if (!error)
         {
            Writelog("Uploaded FW iD : " + uploadedFWID);
            //přiřazení FW k DPS
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + uploadedFWID.Remove(uploadedFWID.Length - 1, 1), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
               TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
               //zamačkne se tlačítko pro tisk
               if (printlabel)
               {
                  FormWhatDoNext _FWHD = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                  _FWHD.ShowDialog();

                  // In this dialog, button 1 is "don't print" and button 3 is "print". Printing
                  // keeps printlabel true for the next board, while any other answer turns the
                  // prompt off for the rest of the session.
                  switch (FormStart.returnvalue)
                  {
                     case 1:
                        printlabel = false;
                        break;
                     case 3:
                        //odesle pozadavek na tisk
                        string textline2 = "Otestovano na: " + FormStart.kazetaNAME;
                        string textline1 = "PN: " + FormStart.moduleID;
                        string dateline1 = ""; //datum se v nelablulu neposila
                        string name = FormStart.uzivatelJmeno;
                        string dnesniden = DateTime.Now.ToString();
                        string snall = DPSmainserialnumber;
                        string snall2 = "DPSSN: " + DPSmainserialnumber;
                        string status = "TESTED";
                        string print = "1";
                        string printerserver = FormStart.printerNAME;
                        PrintLabelviamng PTV = new PrintLabelviamng();
                        PTV.Print(textline2, textline1, dateline1, name, dnesniden, snall, snall2, status, print, printerserver);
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
               // A failed registration is shown to the operator and written to the protocol, but
               // it does not set the error flag.
               MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
               TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
            }
         }
      }
      /// <summary>
      /// Reads the product's parameter 140 file path and sends the file's bytes together with the
      /// MAC through SetBasicInfo, then waits 15 s. It returns silently when the reply contains
      /// "error", and the MAC must already hold hex text or Int64.Parse throws.
      /// </summary>
      private void SetConfiguration()
      {
         //nacteni params na serveru - kde je hmi
         datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=140", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
         if (datafromserver[0].Contains("error"))
         {
            return;

         }
         string sourceFile = datafromserver[0];
         Writelog("Konfigurace parametr 140: " + datafromserver[0]);
         Writelog("MAC:" + mac);
         long xmac = Int64.Parse(mac, System.Globalization.NumberStyles.HexNumber);
         Writelog("Nahrávání konfigurace...");
         client.SetBasicInfo(plcAddr, xmac, "admin", "rw", File.ReadAllBytes(sourceFile));
         Writelog("Čekání 15s");
         Thread.Sleep(15000);
         Writelog("Konfigurace proběhla.");


      }

      /// <summary>
      /// Writes the PC's UTC time to the unit's clock, power-cycles the unit through resetnapajeni,
      /// then reads the clock back. The read therefore shows the time the unit held across a
      /// restart. A failed read or a mismatch fails the run through ShowError.
      /// </summary>
      private void RTC(TreeNode node)
      {
          

         // The reference is captured before about 25 s of reconnecting and power cycling; a
         // read-back in the next minute is still accepted.
         DateTime time1 =  DateTime.UtcNow;
       
         DateTime readedtime;

        
         try
         {
            
            readedtime = client.GetPlcUtcRtc(plcAddr);
            Writelog("Před nahráním času UTC." + readedtime.ToString());
         }
         catch { }
         //---------Připojení a login na PLC
         try
         {
            
            client.Connect(new TcpConnectionParameters("192.168.1.10", 12346,false));//v5
            
            client.Login(plcAddr, "admin", "rw");

            Writelog("Proběhlo připojení a přihlášení plc.");
         }
         catch
         {
            Writelog("Připojení a přihlášení k PLC se nezdařilo!");
         }

         try
         {
            
            client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow.ToUniversalTime());
            Writelog("Proběhlo zapsání času." + DateTime.UtcNow.ToUniversalTime().ToString());
         }
         catch
         {
            Writelog("Nastavení času se nezdařilo!");
            node.BackColor = Color.Red;
         }
         resetnapajeni();

         

         try
         {
            readedtime = client.GetPlcUtcRtc(plcAddr);
         }
         catch
         {
            readedtime = DateTime.MinValue;
         }

         try
         {
            
            readedtime = client.GetPlcUtcRtc(plcAddr);
            Writelog("Proběhlo vyčtení času UTC." + readedtime.ToString());
            Writelog("aktuální pc  čas UTC." + DateTime.UtcNow.ToUniversalTime().ToString());
            node.BackColor = Color.LightGreen;
            Writeprotocol("RTC", "Nastavení času", "OK");
         }
         catch
         {
            Writelog("Přečtení času se nezdařilo!");
            Writeprotocol("RTC", "Vyčtení času", "ERROR");
            node.BackColor = Color.Red;
            ShowError("RTC ERROR");
         }


         // Passes when the read-back falls in the same minute as the reference or in the next
         // one, also across an hour or day boundary.
         long rozdilMinut = readedtime.Ticks / TimeSpan.TicksPerMinute - time1.Ticks / TimeSpan.TicksPerMinute;
         if (rozdilMinut == 0 || rozdilMinut == 1)
         {
         }
         else
         {
            Writelog("Vyčtený čas neodpovídá nastavenému!");
            Writeprotocol("RTC", "Nastavení času", "ERROR");
            ShowError("RTC ERROR");
         }



      }

      private void TESTHW(TreeNode node)
      {
         // The operator checks temperature, CO2 and touch on the display, with a reference
         // picture. Button 1 passes and button 3 fails; any other result leaves the node unchanged
         // and writes no protocol line.
         FormWhatDoNext okthw = new FormWhatDoNext("Zkontrolujte zobrazované hodnoty na displeji: \r\n Teplota\r\n CO2 \r\n Kontrola dotyku přepnutím záložek.\r\n", "OK", "", "NEFUNGUJE", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "\\automat\\02display.jpg");
         okthw.ShowDialog();
         switch (FormStart.returnvalue)
         {
            case 1:
               //nastavi HW - OK
               Writelog("Test HW - OK");
               Writeprotocol("HW", "TestHW", "OK");
               node.BackColor = Color.LightGreen;
               break;
            case 3:
               //nastavi HW - ERROR
               Writelog("Test HW - ERROR");
               Writeprotocol("HW", "TestHW", "ERROR");
               node.BackColor = Color.Red;
               ShowError("TestHW - ERROR");
               break;
            default:

               break;
         }
      }

      /// <summary>
      /// kontroluje komunikaci I/O modulu s PLC a vyhodnoti komunikaci
      /// </summary>
      private bool testKomunikace(TreeNode node)
      {
         // The application is started in normal mode with errors ignored, and the 5 s pause gives
         // the unit time to begin polling the serial bus before testcom listens on the port from
         // the SlaveCOM setting.
         try
         {
            client.StartPlcApplication(plcAddr, RunMode.Normal, false, false);
         }
         catch
         { }
         System.Threading.Thread.Sleep(5000);
         com1 = 0;
         com1 = testcom(1, findsetting.FindValueOf("SlaveCOM"));

         string chybakomunikace = "Chyba komunikace:\r\n\n";

         // Builds the text for the failure message: codes 2 to 4 are reported as a wiring fault
         // and code 5 as no communication.
         switch (com1)
         {
            case 0:
               chybakomunikace = chybakomunikace + "COM1 - netestován\r\n";
               break;
            case 1:
               chybakomunikace = chybakomunikace + "COM1 - OK\r\n";
               break;
            case 2:
               chybakomunikace = chybakomunikace + "kabel COM1 je špatně zapojen\r\n";
               break;
            case 3:
               chybakomunikace = chybakomunikace + "kabel COM1 je špatně zapojen\r\n";
               break;
            case 4:
               chybakomunikace = chybakomunikace + "kabel COM1 je špatně zapojen\r\n";
               break;
            case 5:
               chybakomunikace = chybakomunikace + "COM1  NEKOMUNIKUJE\r\n";
               break;
         }
         //kontroluje jestli nastala chyba v komunikaci
         if (com1 != 1)
         {
            // On failure the client is disconnected before the error is reported.
            client.Disconnect();
            Writelog(chybakomunikace);
            Writeprotocol("RS485", "message", "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("RS485:" +chybakomunikace);
            return false;
         }
         else
         {
            Writelog("COM1 komunikuje - OK.");
            Writeprotocol("RS485", "komunikuje", "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;
         }
      }

      #endregion


      #region InitializeComponent
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// The order of nodes added to treeView1 sets the indices that Test uses. The initial check
      /// states here are overridden by Start before every board.
      /// </summary>
      private void InitializeComponent()
      {
         System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Min power test");
         System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Upload configuration");
         System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Upload project");
         System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Test RTC");
         System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Test RS485");
         System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Test HW");
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormE3_HLxxx));
         this.TbLog = new System.Windows.Forms.TextBox();
         this.treeView1 = new System.Windows.Forms.TreeView();
         this.TbProtokol = new System.Windows.Forms.TextBox();
         this.splitContainer4 = new System.Windows.Forms.SplitContainer();
         this.splitContainer5 = new System.Windows.Forms.SplitContainer();
         this.BtInfo = new System.Windows.Forms.Button();
         this.splitContainer6 = new System.Windows.Forms.SplitContainer();
         ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).BeginInit();
         this.splitContainer4.Panel1.SuspendLayout();
         this.splitContainer4.Panel2.SuspendLayout();
         this.splitContainer4.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
         this.splitContainer5.Panel1.SuspendLayout();
         this.splitContainer5.Panel2.SuspendLayout();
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
         treeNode1.Name = "Node1";
         treeNode1.Text = "Min power test";
         treeNode2.Checked = true;
         treeNode2.Name = "Node0";
         treeNode2.Text = "Upload configuration";
         treeNode3.Checked = true;
         treeNode3.Name = "Node0";
         treeNode3.Text = "Upload project";
         treeNode5.Name = "Node0";
         treeNode5.Text = "Test RTC";
         treeNode6.Name = "Node0";
         treeNode6.Text = "Test RS485";
         treeNode7.Checked = true;
         treeNode7.Name = "Node0";
         treeNode7.Text = "Test HW";
         this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode5,
            treeNode6,
            treeNode7});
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
         // 
         // splitContainer5.Panel2
         // 
         this.splitContainer5.Panel2.Controls.Add(this.BtInfo);
         this.splitContainer5.Size = new System.Drawing.Size(784, 287);
         this.splitContainer5.SplitterDistance = 367;
         this.splitContainer5.TabIndex = 0;
         // 
         // BtInfo
         // 
         this.BtInfo.Dock = System.Windows.Forms.DockStyle.Fill;
         this.BtInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 48F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
         this.BtInfo.Location = new System.Drawing.Point(0, 0);
         this.BtInfo.Name = "BtInfo";
         this.BtInfo.Size = new System.Drawing.Size(413, 287);
         this.BtInfo.TabIndex = 4;
         this.BtInfo.Text = "...";
         this.BtInfo.UseVisualStyleBackColor = true;
         this.BtInfo.Visible = false;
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
         // FormE3_HLxxx
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(784, 504);
         this.Controls.Add(this.splitContainer4);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.Name = "FormE3_HL070";
         this.Text = "HLxxx";
         this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
         this.Load += new System.EventHandler(this.FormMain_Load);
         this.splitContainer4.Panel1.ResumeLayout(false);
         this.splitContainer4.Panel2.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
         this.splitContainer4.ResumeLayout(false);
         this.splitContainer5.Panel1.ResumeLayout(false);
         this.splitContainer5.Panel2.ResumeLayout(false);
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

      #endregion

      #region Fields

      /// <summary>
      /// Raw timestamped log, appended by Writelog and uploaded or emailed by EndTest.
      /// </summary>
      private TextBox TbLog;
      /// <summary>
      /// Formatted test protocol, written by Writeprotocol and also saved per serial by
      /// BarCodeReadEnd.
      /// </summary>
      private TextBox TbProtokol;
      /// <summary>
      /// Check boxes double as run flags. Test runs a step only while its node is checked, and
      /// steps uncheck their node when done.
      /// </summary>
      private TreeView treeView1;
      private SplitContainer splitContainer4;
      private SplitContainer splitContainer5;
      private SplitContainer splitContainer6;
      /// <summary>
      /// Large result banner, hidden at the start of each board and shown as OK or ERROR by
      /// EndTest.
      /// </summary>
      private Button BtInfo;
      private System.ComponentModel.IContainer components = null;

      #endregion
   }
}
