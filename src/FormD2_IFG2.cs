/*
 * Runs a board test station as a Windows form. For each board it reads a QR serial, asks the
 * operator to insert the board, then runs the steps checked in the tree view: flash an image
 * through the JLINK helper with a .jflash project, write two consecutive MAC addresses with an
 * external tool, and register the firmware on the production server. A Modbus master is opened in
 * the constructor and closed when the form closes; it switches fixture register bits by
 * read-modify-write to set the supply and blink signals. Log, protocol and console text boxes
 * collect timestamped output, which EndTest uploads. The shared error flag lets ShowError act once
 * per board and uncheck every later step, and Start clears it for each board; further helpers
 * drive sdphost and blhost commands that program and read back fuse words.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using Modbus_Poll_CS;
using WinSCP;
using System.Net.NetworkInformation;




namespace AutoTester3
{
    /// <summary>
    /// Every step runs on the UI thread: waits use Thread.Sleep, and the log helpers call
    /// Application.DoEvents so the text boxes repaint while a step blocks.
    /// </summary>
    public class FormD2_IFG2 : Form
    {
        /// <summary>
        /// Signature used with Invoke in frmBarCode_FormClosed, so that BarCodeReadEnd runs on the
        /// form's own thread.
        /// </summary>
        private delegate void BarCodeEnd();
        //INTERNET
        private SendEmail email = new SendEmail();
        /// <summary>
        /// Server client shared by every step. Its SEND replies are split into lines and read by
        /// position: the first line carries a status or header, and the following lines carry data
        /// rows.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Static, so all instances of this form share the value; Start clears it at the beginning
        /// of each board cycle.
        /// </summary>
        public static string mac = "";
        /// <summary>
        /// Holds the path of the first .bin that FindFWs finds in a firmware folder; when there are
        /// several firmware rows, the last row's file remains here.
        /// </summary>
        private string slozkaFinalRT ;
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Settings lookup for the Modbus port, board IP, fixture id and tool paths; each value is
        /// read by key name when it is needed.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        //MODBUS
        ESG.Drivers.SscpClient.SharkTcpClient client = new ESG.Drivers.SscpClient.SharkTcpClient(
               508,//portnumber
               TimeSpan.FromSeconds(120d),//sendTimeout
               TimeSpan.FromSeconds(120d),//receiveTimeout
               ESG.Drivers.SscpParser.ProtocolParser.ChecksumType.Crc32);
        /// <summary>
        /// Static serial port shared across instances of the form.
        /// </summary>
        public static System.IO.Ports.SerialPort MasterPort = new System.IO.Ports.SerialPort();
        /// <summary>
        /// Modbus master that the constructor opens and FormMCIOII_FormClosed closes;
        /// ModbusMaskWriteFunction is the only code here that sends through it.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();

        /// <summary>
        /// One-element buffer reused by every ModbusMaskWriteFunction call: SendFc3 fills it by ref
        /// and SendFc16 writes it back, so each call handles exactly one register.
        /// </summary>
        ushort[] values = new ushort[1];
        /// <summary>
        /// Sent as the addressing id in the Evidence request; nothing here changes it from "0".
        /// </summary>
        private string ADDRESSid = "0";
        public static int results = 1;
        //NATAVENÍ RT

        private bool error= false;
        /// <summary>
        /// Board serial taken from the QR dialog; it keys the server requests, the protocol upload
        /// and the printed labels.
        /// </summary>
        private string DPSplcserialnumber;
        private string DPSname;
        /// <summary>
        /// DPSID and FWID come from the last firmware row parsed by FindFWs. DPSID is sent with the
        /// availability check and FWID with the Evidence registration.
        /// </summary>
        private string DPSID;
        private string FWID;
        /// <summary>
        /// Starts true, so the first successful board prompts for a label. Choosing not to print
        /// sets it false, and Evidence then stops asking for later boards on this form instance.
        /// </summary>
        private bool printlabel= true;
        /// <summary>
        /// Response buffer shared by FindFWs, NahratTestRT, Evidence, SetMAC and LockJTAG, and
        /// overwritten by each server call; read it only right after the call that filled it.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// mac1 holds the hexadecimal address from the server, and mac2 holds the next address,
        /// computed in SetMAC.
        /// </summary>
        private string mac1 = "";
        private string mac2 = "";
        /// <summary>
        /// Read once when the form is created, so SetMAC uses the BoardIP value as it was at
        /// construction.
        /// </summary>
        private string ip2=new FindSettings().FindValueOf("BoardIP");
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Convert.ToInt32 throws if the baud-rate setting is not numeric, so a bad setting fails
        /// during construction, before Load runs Start.
        /// </summary>
        public FormD2_IFG2()
        {
            InitializeComponent();

            //Set up MasterPort
            MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None,System.IO.Ports.StopBits.One);
        }

        //
        private void FormMain_Load(object sender, EventArgs e)
        {
            // Start runs synchronously inside the Load handler, so the whole board loop, with its
            // modal dialogs, runs before Load returns; this.Close calls inside Start end the form.
            Start();
        }
        //cteni carekoduu

        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            // Invoke runs BarCodeReadEnd on the thread that owns this form, whichever thread
            // raised the closing event.
            Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the Modbus port opened in the constructor, however the form was closed,
            // including by the this.Close calls in Start.
            MODBUS.Close();
        }
        //cteni carekodu konec procesu
        private void BarCodeReadEnd()
        {

            // A null or empty barcode does nothing. Exactly six characters are accepted, and any
            // other length asks for a rescan.
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now + ": " + "Serial number: " + FormStart.barcode + " \r\n");
                    // The current protocol text is saved and a header with module, serial and time
                    // is written first; the saved text is then appended back, so the header ends
                    // up above the earlier entries.
                    string textprotokol = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tIMXRT  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now + " \r\n");
                    TbProtokol.AppendText(textprotokol);

                    //vytvoreni souboru protokolů
                    try
                    {

                        // The file is named after the barcode, inside the folder stored at index
                        // 21 of FormStart.SAVEDATA.
                        string FilePath_Protokol = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode + ".txt";
                        System.Text.StringBuilder tempdata = new StringBuilder();

                        // The new protocol, a separator line and the old file contents are
                        // gathered in memory before the file is reopened. Reading must finish
                        // first because the StreamWriter below truncates the file, and the newest
                        // protocol ends up at the top.
                        using (StreamReader sr = new StreamReader(FilePath_Protokol))
                        {
                            // Read the stream to a string, and write the string to the console.


                            tempdata.AppendLine(TbProtokol.Text);
                            tempdata.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = " + "\r\n");
                            tempdata.Append(sr.ReadToEnd());
                            sr.Close();

                        }
                        // A StreamWriter without append replaces the file with the combined text.
                        using (StreamWriter sw = new StreamWriter(FilePath_Protokol))
                        {
                            // Read the stream to a string, and write the string to the console.                            
                            sw.Write(tempdata.ToString());
                        }
                    }
                    catch
                    {
                        //pokud ne vytvori se
                        string FilePath_Protokol = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode + ".txt";
                        // Reached when the existing file cannot be read, for example when it does
                        // not exist yet; a new file is created that holds only the current
                        // protocol.
                        System.IO.StreamWriter sw_p = new StreamWriter(FilePath_Protokol);
                        sw_p.WriteLine(TbProtokol.Text);
                        sw_p.Close();

                    }

                }
                else
                {
                    //chybný kód návrat do žádání o čtení
                                    string message = "Rescan barcode! ";
                                    string caption = "Rescan barcode!";
                                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                                    DialogResult result;

                                    // Displays the MessageBox.
                                    result = MessageBox.Show(message, caption, buttons);


                                    // The new six-character barcode dialog reuses
                                    // frmBarCode_FormClosed, so this method runs again after each
                                    // scan until a six-character or empty code arrives.
                                    FormBarCode frm2 = new FormBarCode(6);
                                    frm2.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                                    frm2.Show();
                                }
                            }
                        }
    //vymaze formulář
        private void Start()
        {
            // A full board cycle repeats only when the operator picks option 1 in the final
            // dialog.
            bool again;
            do
            {
                again = false;
                // Hides the result button and clears the console text and the static mac before
                // the next board.
                BtInfo.Visible = false;
                tBkonzole.Text = "";
                mac = "";
                //vypis konkretniho procesoru do hlavniho okna
                this.Text = FormStart.moduleNAME;

                //najiti obrazku prvnich z automator.
                findpic.FIND("automat",splitContainer5.Panel2,this.Name);
                //CTENI QRCODu
                FormStart.qrcode = null;
                // The dialog stores the scanned value in FormStart.qrcode. That field was cleared
                // just above, so a cancelled scan leaves null rather than the previous board's
                // code.
                FormQRCode w = new FormQRCode("Načti DPS");
                w.ShowDialog();


                //load title - module
                // - board

                DPSplcserialnumber = FormStart.qrcode;
                // Reset for each board. ShowError acts only while error is false, and Test sets
                // each step's check to !error, so without this reset a board following a failure
                // would have every step skipped.
                error = false;
                // A null or empty code, "000000", or a code shorter than five characters is
                // flagged through ShowError. The cycle still continues through the dialogs, with
                // all steps unchecked.
                if (string.IsNullOrEmpty(DPSplcserialnumber) || DPSplcserialnumber == "000000" || DPSplcserialnumber.Length<5)
                {

                    ShowError("Načtena DPS s číslem " + DPSplcserialnumber);
                }
                // The scanned code is recorded in the protocol even when it was rejected above.
                TbProtokol.AppendText(DateTime.Now + " AUT: Načtena DPS s číslem " + DPSplcserialnumber + "\r\n");


                treeView1.SelectedNode = null;


                //dotaz vlozitDPSdokazety  bin\Debug\funkcni\Sipky_dole.jpg


                FormWhatDoNext xx = new FormWhatDoNext("Vložte DPS", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray,"");
                xx.ShowDialog();
                // Only option 4 leaves here: it clears FormStart.work, closes the form and returns
                // without testing. Options 1 to 3 fall through to Test.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        break;
                    case 2:
                        break;
                    case 3:
                        break;
                    case 4:
                        FormStart.work = "";
                        this.Close();
                        return;
                }

                //zde vstoupím do testu
                Test();
                //
                //dotaz vlozitDPSdokazety  bin\Debug\funkcni\Sipky_dole.jpg
                xx = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray,"");
                xx.ShowDialog();
                // Option 1 loops for another board. Option 2 sets work to "mechanical" and closes,
                // option 3 clears work and closes, and option 4 clears work and stays open without
                // looping.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        again = true;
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
                }
            }
            while (again);
        }
        //konec Start

        //main routine for testing internal function of boards
        //vrací 0 kody jsou v povolenem rozsahu
        //vrací 1 kody jsou v nepovoleném rozsahu
        private void Test()
        {            
            // The service counter and the server-side protocol and log records are set up before
            // any step writes to the text boxes.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

            //check all
            foreach (TreeNode node in treeView1.Nodes)
            {
                // An earlier ShowError, such as one for an invalid QR code, leaves error true. All
                // steps then start unchecked, and only power-off, EndTest and Evidence run.
                node.Checked = !error;
                node.BackColor = Color.LightGray;
            }
            //
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            //nahrat RT
            if (treeView1.Nodes[0].Checked)
            {
                NahratTestRT(treeView1.Nodes[0]);
                // DoEvents lets the tree repaint its new colours before the next step blocks the
                // UI thread.
                Application.DoEvents();
            }
            //SET MAC
            if (treeView1.Nodes[1].Checked)
            {
                // Waits 2 s, then sets the low byte of register 9 back to 4, replacing the 0 that
                // NahratTestRT wrote at its power-off step.
                Thread.Sleep(2000);
                ModbusMaskWriteFunction(1, 9, 255,4) ;
                // SetMAC runs only if the board answers a ping within PingModule's 20 attempts.
                if (!PingModule(findsetting.FindValueOf("BoardIP")))
                {
                    ShowError("Ping on 192.168.1.10 - ERROR");
                }
                else
                {
                    SetMAC(treeView1.Nodes[1]);
                }
                // Cleared on both branches, so a second pass never repeats this step.
                treeView1.Nodes[1].Checked = false;
                Application.DoEvents();
            }
            Writelog("Odpojení napájení.");
            // Writes 0 into the low byte of register 9 at the end of every run, whatever the step
            // results.
            ModbusMaskWriteFunction(1, 9, 255, 0);


            Writelog("Konec testu.");
            EndTest();
            Application.DoEvents();

            // Evidence ignores node 2's check state and decides only by the error flag.
            Evidence(FormStart.moduleID, treeView1.Nodes[2]);

            Application.DoEvents();
            

        }

        //konec testu akce chyba nebo načteno dalsi fw
        private void EndTest()
        {
            try
            {
                
                // Protocol, log and console texts are uploaded with the error flag before the
                // result is shown. Anything written afterwards, such as Evidence's protocol lines,
                // is not in this upload.
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtokol.Text, error);  
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "console", tBkonzole.Text, error);
                if (error == false)
                {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    // Success pulse: the whole register is overwritten (mask 0xFFFF) with 0xF00
                    // and then 0, twice, with 100 ms gaps added to the pauses inside
                    // ModbusMaskWriteFunction.
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x00);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x00);

                }
                else
                {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    // On failure, the form name and the log text go out by email.
                    email.SEND(this.Name, TbLog.Text);
                }

                TbLog.AppendText(DateTime.Now + ": " + "Remove board... " + "\r\n");

            }
            catch (InvalidCastException)
            {
                // Exceptions from the uploads, email or Modbus calls are shown in a message box,
                // and the cycle continues.
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ShowError(string chyba)
        {

            // This guard lets only the first error per board signal, prompt and record; later
            // calls do nothing until Start resets the flag.
            if (error == false)
            {
                
                                //signal error
                            ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                            Thread.Sleep(200);
                            ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x00);
                            Thread.Sleep(200);
                            ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                            Thread.Sleep(200);
                            ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x00);
                            Thread.Sleep(200);
                            ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                            Thread.Sleep(200);
                            ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x00);


                var result1 = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon,"");
                result1.ShowDialog();
                // Button 1 prints a label. Button 3 and any other value skip printing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        #region mistnejzpusob_nepouzivatTED
                        //tisk štitku s chytlavkou - DPS 
                        //full string 126 ch + [////// /////] v textu - 1 ch -> 128
                        //insert [] = 2 ch -> 130

                        chyba = chyba.PadRight(130, ' ');
                        string Radek4 = "ERROR: ";
                        string Radek3 = chyba.Substring(0, 25);
                        string Radek2 = chyba.Substring(25, 25);
                        string Radek1 = FormStart.uzivatelJmeno; //id_operatora; // reseni na jmeno operatora
                        string Radek0 = DateTime.Now.ToString(); //datum_cas_vyroba;
                        string BarCode = DPSplcserialnumber;
                        string TextBarCode = "DPSSN: " + DPSplcserialnumber;
                        string Status = "ERROR";
                        string Count = "1";
                     
                        // The printer name comes from FormStart. The label receives five text
                        // lines plus barcode, caption, status and count.
                        string PrinterName = FormStart.printerNAME;
                        
                        //tisk na model DD 112
                        PrintLabelviamng prg0 = new PrintLabelviamng();
                        prg0.Print(Radek4, Radek3, Radek2, Radek1, Radek0, BarCode, TextBarCode, Status, Count,PrinterName);
                        #endregion

                        break;
                    case 3:

                        //netiskne

                        break;
                }

                // The message is recorded with an ERROR status in both the protocol and the log
                // before the flag is set.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                foreach (TreeNode node in treeView1.Nodes)
                {
                    // Unchecking every node makes Test skip the steps that have not run yet.
                    node.Checked = false;
                }

                error = true;
                
            }
        }
        //funrion asks for fw and return false if no fw is foun
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            //pokud je nalezen FW

            if (datafromserver.Length > 1)
            {   //vymazani 1 (header) radky
                // Blanking the header makes the loop skip it. The array has one row per line after
                // the header, so blank lines leave rows with null entries.
                datafromserver[0] = "";
                int cislorady = 0;
                //cyklem projedou kremnicky
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string line in datafromserver)
                {
                    if (line != "")
                    {
                        //podil radky podle stredniku
                        rozdelenaradka = line.Split(new char[] { ';' });

                        //zapis do pole složku s FW
                        FormStart.FW[cislorady, 0] = rozdelenaradka[4];
                        FormStart.FW[cislorady, 1] = rozdelenaradka[3];
                        FormStart.FW[cislorady, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[cislorady, 3] = rozdelenaradka[0];
                        // Overwritten on each row, so after the loop these fields hold the last
                        // row's values.
                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        FWID = rozdelenaradka[0];

                            // A folder field such as "X:/fw/abc/" becomes "X:\fw\abc\RT_BOOTLDR\".
                            // That folder must hold at least one .bin; otherwise the method
                            // reports the error and returns false at once, leaving later rows
                            // unread.
                            string FWloc = rozdelenaradka[2].Replace("/", "\\") + "RT_BOOTLDR\\";
                            string[] myarr = Directory.Exists(FWloc) ? Directory.GetFiles(FWloc, "*.bin") : new string[0];
                            if (myarr.Length == 0)
                            {
                                ShowError("Nebyl nalezen FW ve složce " + FWloc);
                                return false;
                            }

                            // Only the first .bin found is kept.
                            slozkaFinalRT = myarr[0]; 

                        Writelog("Nalezený FW #" + cislorady + ": " + slozkaFinalRT);
                        cislorady++;
                    }


                }
                // True once every non-empty row has pointed to a folder containing a .bin.
                return true;
            }
            else
            {
                // A reply of one line or less means no firmware is paired with the product id.
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }
        //modbus
        //REGISTER NO:	BIT:	DESCRIPTION
        void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {

            // Read-modify-write of one holding register. The 1-based register number is sent as
            // register-1, the masked bits are cleared and setvalue is ORed in. Example: a value of
            // 0x0123 with mask 255 and setvalue 4 gives 0x0100 | 4 = 0x0104, so only the low byte
            // changes. Each transaction sits between 100 ms pauses.
            System.Threading.Thread.Sleep(100);
            //////nacte hodnotu //vymaze
            MODBUS.SendFc3(address, Convert.ToUInt16(register - 1), 1, ref values);
            values[0] = (ushort)(values[0] & ~mask);
            values[0] = (ushort)(values[0] | setvalue);
            // On a read error the write is dropped, unless mask is 0xFFFF: a full mask clears
            // every read bit, so the value written does not depend on the read.
            if (MODBUS.readerror == true)
            {
                Writelog("MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString());
                if (mask != 0xFFFF) return;
            }
            System.Threading.Thread.Sleep(100);
            //nastavi
            MODBUS.SendFc16(address, Convert.ToUInt16(register - 1), 1, values);
            if (MODBUS.writeerror == true)
            {
                Writelog("MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString());
            }
            System.Threading.Thread.Sleep(100);
        }



        //open pictures from browser
        private void OpenPictures(object sender, EventArgs e)
        {
            // get the Bitmap from the pb.Image
            PictureBox pb = sender as PictureBox;
            // Only PictureBox senders are handled; the shell opens ImageLocation with its default
            // program.
            if (pb != null)
            {
                Process.Start(pb.ImageLocation);
            }
        }

        //COMMON

        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            // Polls the PLC statistics every 500 ms until EvalState equals the wanted state. There
            // is no timeout, so the call returns only when that state is reached or
            // GetPlcStatistics throws.
            PlcStatistics statistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out statistics);

                System.Threading.Thread.Sleep(500);
            }
            while (statistics.EvalState != stateToWaitFor);
        }

        /// <summary>
        /// Same polling, but it finishes when EvalState matches either of the two states.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics statistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out statistics);

                System.Threading.Thread.Sleep(500);
            }
            while (statistics.EvalState != stateToWaitFor && statistics.EvalState != stateToWaitFor2);
        }


        private void Writelog(string message)
        {
            //protokol
            // = = = Header = = =
            // Modul:        MCI
            // Serial number: 012345
            // Sent to:
            // Date: 
            // = = = Measurement = = = 

            TbLog.Refresh();
            // Each entry is prefixed with the local date and time; DoEvents lets the box repaint
            // while the caller keeps the UI thread busy.
            TbLog.AppendText(DateTime.Now + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();

        }
        private void writeconsole(string message)
        {
            tBkonzole.Refresh();
            // Fills the console box that the single-argument CMDwrite writes to; EndTest uploads
            // this text as "console".
            tBkonzole.AppendText(DateTime.Now + ": " + message + "\r\n");
            Application.DoEvents();
            tBkonzole.Refresh();

        }
        private void Writeprotocol(string fce, string message, string Status)
        {
            //protokol
            // = = = Header = = =
            // Modul:        MCI
            // Serial number: 012345
            // Sent to:
            // Date: 
            // = = = Measurement = = = 

            TbLog.Refresh();
            // Pads "fce: message" with spaces to 70 characters so the status column lines up in
            // the Courier New box. For example, "FW: ok" (6 chars) gets 64 spaces before "|OK|";
            // text longer than 70 gets no padding.
            string text = fce + ": " + message;
            int vypln = 70 - text.Length;
            string vyrfce = text;
            for (int i = 0; i < vypln; i++)
            {
                vyrfce = vyrfce + " ";
            }

            TbProtokol.AppendText(DateTime.Now + " " + vyrfce + "|" + Status + "|\r\n");
            Application.DoEvents();


        }

        //Evidence přiřazení fw k dps a uloží do management
        private void Evidence(string idvyrobku, TreeNode node)
        {
            // Registration happens only when no error was recorded for this board; otherwise the
            // node is left untouched.
            if (error == false)
            {
                // Sends serial, order item, addressing id, fixture id from settings, employee and
                // FWID. The first reply line must be exactly "OK;" followed by the serial.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "OK;" + DPSplcserialnumber)
                {
                    Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");
                    if (printlabel == true)
                    {
                                                var result3 = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen,"");
                        result3.ShowDialog();
                        // Here button 1 means do not print and button 3 prints, the reverse of
                        // ShowError's dialog; any other value also stops further prompts.
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:

                                #region mistnejzpusob_nepouzivatTED
                                //tisk štitku s chytlavkou - DPS 
                                //full string 126 ch + [////// /////] v textu - 1 ch -> 128
                                //insert [] = 2 ch -> 130

                                string Radek4 = "Otestovano na: " + FormStart.kazetaNAME;
                                // Radek3 ends with an empty ADR field, and Radek2 stays blank.
                                string Radek3 = "PN: " + FormStart.moduleID + " ADR: ";
                                string Radek2 = "";
                                string Radek1 = FormStart.uzivatelJmeno; //id_operatora; // reseni na jmeno operatora
                                string Radek0 = DateTime.Now.ToString(); //datum_cas_vyroba;
                                string BarCode = DPSplcserialnumber;
                                string TextBarCode = "DPSSN: " + DPSplcserialnumber;
                                string Status = "TESTED";
                                string Count = "1";

                                string PrinterName = FormStart.printerNAME;
                                
                                //tisk na model DD 112
                                PrintLabelviamng prg0 = new PrintLabelviamng();
                                prg0.Print(Radek4, Radek3, Radek2, Radek1, Radek0, BarCode, TextBarCode, Status, Count,PrinterName);
                                printlabel = true;
                                #endregion


                                break;
                            default:
                                printlabel = false;
                                break;
                        }
                    }
                    // Success marks the node green; the branch below shows the server reply and
                    // marks it red without calling ShowError. Evidence runs after EndTest, so
                    // neither outcome changes the result button.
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

        //nahrani RT ze složky fw - FW musí být zároveň dáno k procesoru a metoda je univerzální
        private bool NahratTestRT(TreeNode node)
        {
            // Sets the low byte of register 9 to 4, the same byte the power-off step later sets to
            // 0, before locating firmware and asking the server.
            ModbusMaskWriteFunction(1, 9, 255, 4);
            
            if (FindFWs(FormStart.moduleID))
            {
                // Asks whether the board may be programmed. The first reply line is logged as the
                // status and then matched against "error;N" codes.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID+"&id_osazene_desky="+DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);


                // Codes 1, 4, 5 and 6 stop with a database message, codes 2 and 3 let the operator
                // release the board and continue, and any other "error;" stops with the server
                // text. The numbered codes are tested before the generic "error;" match.
                if (datafromserver[0].Contains("error;1"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else if (datafromserver[0].Contains("error;2"))
                {
                    // Yes sends a release request and continues only if its first line contains
                    // OK. No records the server message as an error.
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] datafromserver2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                        Writeprotocol("MAN", "Uvolnit desku k programování ? " + datafromserver2[0], "X");
                        if (!datafromserver2[0].Contains("OK"))
                        {

                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver2[0]);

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
                    // Handled the same way as code 2.
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] datafromserver2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                        Writeprotocol("MAN", "Uvolnit desku k programování ? " + datafromserver2[0], "X");
                        if (!datafromserver2[0].Contains("OK"))
                        {

                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver2[0]);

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

                // Fixed value that is reported in the failure log line.
                string errorcode = "1";

                // Flashes the image for "U1" at the given start address. UploadJLINK locates its
                // own file through the JLINK helper, separately from slozkaFinalRT found by
                // FindFWs.
                bool upload =UploadJLINK("U1", "0x60000000");

                //MODBUS POWER OFF
                Writelog("Odpojení napájení.");
                ModbusMaskWriteFunction(1, 9, 255, 0);
                // After writing 0, the code waits 1 s before reporting, whatever the upload result
                // was.
                System.Threading.Thread.Sleep(1000);


                //True uploading ok
                if (upload == true)
                {
                    // Success marks node 0 green and returns true; failure marks it red and raises
                    // ShowError.
                    Writelog("Proběhlo nahrání testovacího RT");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    return true;
                }
                else
                {
                    Writelog("error: Nepodařilo se nahrát RT.\n\r error code:" + errorcode + " -> Opakovat");

                    node.Checked = false;
                    node.BackColor = Color.Red;

                    ShowError("Nepodařilo se nahrát RT.");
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
            //retrun stringu       
            JLINK Jlink = new JLINK();
            // FoundFW, called with the designation and the RT_BOOTLDR subfolder, fills
            // lastfirmware; the folder of that file must also contain a .jflash project.
            Jlink.FoundFW(oznaceniprocesoru, "\\RT_BOOTLDR\\");

            var slozkaFinal = Path.GetDirectoryName(Jlink.lastfirmware);
            // The first .jflash found in the image's folder is the project used.
            string[] JFLASHproject = Directory.GetFiles(slozkaFinal, "*.jflash");

            string JFLASHpath = "";
            if (JFLASHproject.Length == 0)
            {
                this.Writelog("Nebyl nalezen projekt ve složce " + slozkaFinal);
                return false;
            }
            else
            {

                JFLASHpath = Path.GetFileName(JFLASHproject[0]);
                this.Writelog("Byl nalezen projekt." + JFLASHpath);



                // Both files are copied into one temporary folder, overwriting earlier copies, and
                // UploadCMD receives these copies rather than the originals.
                File.Copy(Jlink.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(Jlink.lastfirmware),true);
                File.Copy(JFLASHproject[0], "C:\\Pracovni\\AT\\Tempfiles\\" + JFLASHpath,true);

                Jlink.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(JFLASHpath), "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(Jlink.lastfirmware), startaddress);

                // An exit code of 0 from the JLINK helper counts as success; any other value
                // returns false.
                if (Jlink.exitcode == 0)
                {
                    return true;
                }
                else

                {
                    return false;
                }
            }
        }
        
        private bool PingModule(string ipaddress)
        {
            Ping ping = new Ping();
            // Up to 20 attempts, each followed by a 1 s pause, including after a success. The
            // first successful reply returns true; failure on all 20 returns false.
            for (int i=0; i < 20; i++)
            {
                PingReply pingresult = ping.Send(ipaddress);
                Writelog("ping " + i.ToString() + "x");
                System.Threading.Thread.Sleep(1000);
                if (pingresult.Status == IPStatus.Success)
                {
                    Writelog("ping Success");
                    return true;
                }
            }
            return false;
        }
        //cloud bow tool a kopie stare MAC++
        private bool SetMAC(TreeNode node)
        {
            // Requests the board's record. A second line must be present, and it is split on ';'.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length < 2)
            {
                ShowError("Set MAC ERROR.");
                node.BackColor = Color.Red;
                node.Checked = false;
                return false;
            }
            rozdelenaradka = datafromserver[1].Split(new char[] { ';' });



            // An existing address is reused only when the row has exactly eight fields and the
            // eighth is non-empty; if it holds several addresses joined by '~', the first is
            // taken. Otherwise the server assigns a new one.
            if (rozdelenaradka.Length==8 && rozdelenaradka[7] != "")
            {
                string[] list = rozdelenaradka[7].Split(new char[] { '~' });
                mac1 = list[0];
                Writelog("DPS: " + DPSplcserialnumber + " Již obsahuje MAC adresu v managementu: " + mac1);
            }
            else
            {
                //vygeneruje se a xname se vrati mac1
                mac1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps="+ DPSplcserialnumber + "&id_vyrobku="+ FormStart.moduleID, "");
                Writelog(" Pro DPS: " + DPSplcserialnumber +" byla vygenerována nová mac adresa v managementu: " + mac1);
            }

              long tempmac1;
              // The address must parse as hexadecimal. NumberStyles.HexNumber allows leading and
              // trailing white space, so a newline at the end of the server reply still parses,
              // but a "0x" prefix does not.
              if (!long.TryParse(mac1, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out tempmac1))
              {
                  ShowError("Set MAC ERROR.");
                  node.BackColor = Color.Red;
                  node.Checked = false;
                  return false;
              }
              // The second address is the first plus one, written as 12 hex digits: 0A1B2C3D4E5F
              // becomes 0A1B2C3D4E60, and 0A1B2C3D4EFF carries to 0A1B2C3D4F00.
              long tempmac2 = tempmac1 + 1;
              mac2 = tempmac2.ToString("X12");

             Writelog("DPS: " + DPSplcserialnumber + " Obsahuje MAC adresu 1: "+mac1);
              Writelog("DPS: " + DPSplcserialnumber + " Obsahuje MAC adresu 2: " + mac2);


            string FilePath_CloudBowTool = findsetting.FindValueOf("CloudBowTool");
            string FilePath_CloudBowTool_settings = findsetting.FindValueOf("CloudBowTool settings");

            //zapsani mac na desku
            string outlist = CMDwrite(FilePath_CloudBowTool + " -s " + FilePath_CloudBowTool_settings + " -i " + ip2 + " -m " + tempmac1.ToString("x12") +";" + mac2.ToLower(),"C:/Pracovni/AT/Scriptfiles/CloudBowTool/");
          
            Writelog(outlist);
            // Success is judged only by "100%" appearing in the tool output, so an empty output,
            // as after CMDwrite's 20 s limit, counts as failure.
            if (outlist.Contains("100%"))
            {
                //nastavi
                node.BackColor = Color.LightGreen;
                node.Checked = false;

                return true;
            }
            else
            {
                ShowError("Set MAC ERROR.");
                node.BackColor = Color.Red;
                node.Checked = false;

                return false;
            }
        }

        private string CMDwrite(string arguments, string workingdirectory)
        {
            Process process = new Process();
            // The command is typed into cmd.exe through standard input rather than passed as an
            // argument; closing stdin lets cmd exit after that one line.
            process.StartInfo.FileName = "CMD.exe";

            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.ErrorDialog = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.WorkingDirectory = workingdirectory;
            
            //ERROR
            string outlist = "";

            process.Start();
            process.StandardInput.WriteLine(arguments);
            process.StandardInput.Flush();
            process.StandardInput.Close();
            // Standard error is read asynchronously and discarded, which keeps that pipe drained.
            // Standard output is awaited for at most 20 s and left empty if it has not ended by
            // then.
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            process.StandardError.ReadToEndAsync();
            if (output.Wait(20000))
            {
                outlist = output.Result;
            }
            // Dispose releases the Process object; it does not stop cmd if cmd is still running.
            process.Dispose();
            Writelog(outlist);
            return outlist;
        }

        private void ShowShortcut()
        {
            //odpojí napájení před přejitím do módu čtení
            ModbusMaskWriteFunction(1, 9, 255, 0);

            //Show shortcut img
            var result = new FormWhatDoNext("Proveďte zkrat jehlou na DPS a vyčkejte na rozsvícení LED.\r\n Po rozsvícení LED odstraňte jehlu  - nesmí žádná led blikat!", "", "", "Provedu zkrat do 10 s.", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "L:\\WORK-Elektro\\ISO\\VYROBKY\\8000\\PN8249\\automat\\zkrat.jpg");
            // The dialog's choice is not read; the 10 s wait starts as soon as the dialog closes.
            result.ShowDialog();

            //Zpozdeni 10s pro provedeni zkratu
            Thread.Sleep(10000);


            //zapne napájení
            ModbusMaskWriteFunction(1, 9, 255, 4);
            //zpozdeni 5s na naboot navratoveny data kazety
            Thread.Sleep(5000);

        }

        private void UploadLockingprogram(string serialport)
        {

            // Writes the loader image to a numeric address over the given serial port, then jumps
            // to the same address. Each reply must echo the command name and contain "HAB
            // disabled" before the chain goes on.
            string outlist = CMDwrite("sdphost -t 8000 -p " + serialport + ",115200 -j -- write-file 539001344 ./ivt_flashloader.bin");
            if (!outlist.Contains("write-file"))
            {
                ShowError("CMD error");
            }
            else if (!outlist.Contains("HAB disabled"))
            {
                ShowError("CMD error");
            }
            else
            {
                outlist = CMDwrite("sdphost -t 50000 -p " + serialport + ",115200 -j -- jump-address 539001344");

                if (!outlist.Contains("jump-address"))
                {
                    ShowError("CMD error");
                }
                // The jump-address and HAB checks are separate ifs, so both can fail; with error
                // already set, only the first ShowError acts.
                if (!outlist.Contains("HAB disabled"))
                {
                    ShowError("CMD error");
                }
                else
                {
                    // Reads fuse words 0, 1 and 2 in turn; each reply must contain "0 (0x0)
                    // Success." before the next read runs.
                    outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 0");

                    if (!outlist.Contains("0 (0x0) Success."))
                    {
                        ShowError("CMD error");
                    }
                    else
                    {
                        outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 1");

                        if (!outlist.Contains("0 (0x0) Success."))
                        {
                            ShowError("CMD error");
                        }
                        else
                        {
                            outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 2");

                            if (!outlist.Contains("0 (0x0) Success."))
                            {
                                ShowError("CMD error");
                            }

                        }


                    }

                }
            }
           

        }
       
        private void LockJTAG(string serialport,TreeNode node)
        {



            //INSERT PASWORD TO METODA PRO MCI 
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=prirad_heslo&pn_finalniho_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            string hash ="";
            string hashhex = "";
            string uppertemp = "";
            string lowertemp = "";

            // The first reply line is expected as status;hash. list[1] is taken before the status
            // is checked.
            string[] list = datafromserver[0].Split(new string[] { ";" }, StringSplitOptions.None);            
            hash = list[1];//;

            Writelog("Hash from management received.");

            if (list[0].ToUpper().Contains("OK"))
            {
                // Each ASCII byte becomes lowercase hex without padding: hash "abcdefg" gives
                // "61626364656667". Bytes below 0x10 give a single digit.
                byte[] ASCIIValues = Encoding.ASCII.GetBytes(hash);
                foreach (byte b in ASCIIValues)
                {
                    hashhex = hashhex + b.ToString("x");  //MCII ma opacne v registrech (konec 1. registru a prvnich 8 z druheho)
                }
            }else{
                ShowError("Prideleni hash z managementu - ERROR");
                node.Checked = false;
                return;
            }
            

            //prevod na upper a lower hashe
            lowertemp= hashhex.Substring(6, 8);
            uppertemp = "00" + hashhex.Substring(0, 6);

            //zápis uppper
            string outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 6 04400000");

            if (!outlist.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
            }
            else
            {
               
                Writeprotocol("LOCK", "Proběhlo uzamčení JTAG", "OK");
                // The lower word goes into fuse 32, and the upper word into fuse 33 next.
                outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 32 " + lowertemp);
                if (!outlist.Contains("0 (0x0) Success."))
                {
                    ShowError("CMD error");
                }
                else
                {

                    outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 33 " + uppertemp);

                    if (!outlist.Contains("0 (0x0) Success."))
                    {
                        ShowError("CMD error");
                    }
                    else
                    {
                        outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 6");

                        if (!outlist.Contains("0 (0x0) Success."))
                        {
                            ShowError("CMD error");
                        }
                        else
                        {
                            // The read-back check looks for the decimal form: "64656667" is
                            // 1684366951, which must appear in the output of the fuse 32 read.
                            string decimalvalue = Convert.ToString(Convert.ToInt32(lowertemp, 16), 10);

                            Writelog("overeni");

                            outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 32");

                            if (!outlist.Contains(decimalvalue))
                            {
                                ShowError("CMD error overeni");
                            }
                            else if (!outlist.Contains("0 (0x0) Success."))
                            {
                                ShowError("CMD error");
                            }
                            else
                            {
                                // Same check for the upper word: "00616263" is 6382179 in the fuse
                                // 33 output.
                                decimalvalue = Convert.ToString(Convert.ToInt32(uppertemp, 16), 10);

                                Writelog("overeni");

                                outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 33");

                                if (!outlist.Contains(decimalvalue))
                                {
                                    ShowError("CMD error overeni");
                                }
                                else if (!outlist.Contains("0 (0x0) Success."))
                                {
                                    ShowError("CMD error");
                                }
                                else
                                {

                                    // Fuse word 0 is programmed last, only after both hash words
                                    // have been read back and matched.
                                    outlist = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 0 00000040");
                                    if (!outlist.Contains("0 (0x0) Success."))
                                    {
                                        ShowError("CMD error");
                                    }
                                    else
                                    {
                                        Writeprotocol("LOCK", "Proběhlo uzamčení UARTu", "OK");
                                        node.BackColor = Color.LightGreen;
                                    }

                                }
                            }
                        }

                    }




                }

            }
            // The node is unchecked on every path, and it turns green only when every command
            // succeeded.
            node.Checked = false;


        }


        /// <summary>
        /// This overload runs in a fixed tool folder and waits up to 10 s for exit. ReadToEnd then
        /// blocks until stdout closes, and the output goes to the console box instead of the log.
        /// </summary>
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
            process.StartInfo.WorkingDirectory = "C:/Pracovni/AT/Tempfiles/zamykani_JTAGu_iMX_RT/";

            //ERROR
            string outlist = "";

            process.Start();
            process.StandardInput.WriteLine(arguments);
            process.StandardInput.Flush();
            process.StandardInput.Close();
            process.WaitForExit(10000);
            outlist = process.StandardOutput.ReadToEnd();
            process.Dispose();
            writeconsole(outlist);
            return outlist;
        }





        #region Windows Úƒ?in?ƒ?out - formulou?nfu inicializu?ce a uvolu?ou?nife prostif?ou?edki - ?ƒ?out(nemfnit)
        /// <summary> 
        /// Clean up any resources being used. 
        /// </summary> 
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components only when called through Dispose(true), then lets
            // the base form release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor. 
        /// </summary> 
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Upload RT");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Set MAC");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Evidence");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormD2_IFG2));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.BtInfo = new System.Windows.Forms.Button();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tBkonzole = new System.Windows.Forms.TextBox();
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
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(366, 107);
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
            treeNode1.Text = "Upload RT";
            treeNode2.Checked = true;
            treeNode2.Name = "Node0";
            treeNode2.Text = "Set MAC";
            treeNode3.Name = "Node2";
            treeNode3.Text = "Evidence";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3});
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
            this.splitContainer6.Panel1.Controls.Add(this.splitContainer1);
            // 
            // splitContainer6.Panel2
            // 
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 213);
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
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
            this.splitContainer1.Panel1.Controls.Add(this.tBkonzole);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.TbLog);
            this.splitContainer1.Size = new System.Drawing.Size(366, 213);
            this.splitContainer1.SplitterDistance = 102;
            this.splitContainer1.TabIndex = 0;
            // 
            // tBkonzole
            // 
            this.tBkonzole.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tBkonzole.Location = new System.Drawing.Point(0, 0);
            this.tBkonzole.Multiline = true;
            this.tBkonzole.Name = "tBkonzole";
            this.tBkonzole.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.tBkonzole.Size = new System.Drawing.Size(366, 102);
            this.tBkonzole.TabIndex = 5;
            // 
            // FormD2_IFG2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormD2_IFG2";
            this.Text = "PLCDPSCOMAP";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMCIOII_FormClosed);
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
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Log box: EndTest uploads its text as "log", and the same text is emailed on failure.
        /// </summary>
        private TextBox TbLog;
        /// <summary>
        /// Protocol box holding the padded status lines; EndTest uploads it as "protocol", and
        /// BarCodeReadEnd saves it to the barcode file.
        /// </summary>
        private TextBox TbProtokol;
        /// <summary>
        /// Holds Upload RT, Set MAC and Evidence in that order; Test indexes them by position and
        /// resets their checks each run.
        /// </summary>
        private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        /// <summary>
        /// Hidden at the start of each cycle; EndTest shows it green with OK or red with ERROR.
        /// </summary>
        private Button BtInfo;
        /// <summary>
        /// Console box filled by writeconsole; it is uploaded as "console" and cleared by Start.
        /// </summary>
        private TextBox tBkonzole;
        private SplitContainer splitContainer1;
        #endregion
    }
}
