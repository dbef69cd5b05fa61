/*
 * Runs one board type through a production test station, with the whole workflow running from the
 * form's Load event. Start loops once per board. For each board it reads the readout-protection
 * level from the server, powers the fixture from a LAN power supply driven with SCPI text, resets
 * the fixture over Modbus, asks for the scanned PCB serial, waits until the board is inserted and
 * then calls Test. Test walks tree nodes 0 to 9 in a fixed order. Each checked node runs one step:
 * firmware uploads, RF calibration and emission checks on a spectrum analyser, a spectrogram
 * check, a DALI check, RF address pairing and label/database registration. The board is reached
 * through text commands on the STLinkport serial line, built by function_UCA. ShowError sets the
 * shared error flag and unchecks every node, so the remaining steps skip, and EndTest reports the
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Drawing;


//------------------------------------------------------------
// FormW1_WDALI01 - W1_WDALI01
//------------------------------------------------------------
//------------------------------------------------------------
// INSTRUCTIONS - POKYNY
//------------------------------------------------------------
//1.- SE ZOBRAZI PANEL "MENU CO DAL" KTERI NABIZI PROGRAMOVAT DAL NEBO UZAVRIT. 
//------------------------------------------------------------
namespace AutoTester3 //replacenamespace
{
    /// <summary>
    /// Test-station form for one board. The order of the designer's tree nodes fixes which step
    /// each Nodes[index] check in Test runs.
    /// </summary>
    public class FormW1_WDALI01 : Form //replaceform
    {
        #region "Start/Stop functions"

        /// <summary>
        /// Failure flag for the current board. Test clears it, and only ShowError sets it. EndTest
        /// reads it to choose OK or ERROR, and CreateLabel reads it to decide whether to blink the
        /// LEDs.
        /// </summary>
        bool error;
        /// <summary>
        /// Scanned PCB serial for the current board. It is used in every server call, in the
        /// protocol upload and on the labels.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSname;
        private string DPSID;
        public static SerialPort GWINSTEKPort = new SerialPort();

        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// Serial line to the board, opened by OpenCommunicationwithmodule. The boot banners are
        /// read from it directly, and every function_UCA command goes through it.
        /// </summary>
        SerialPort STLinkport = new SerialPort();
        string addressID;
        string FWNAME;
        string FWID;
        string RFaddress;
        /// <summary>
        /// LAN power supply that is addressed with SCPI lines. Channel 1 powers the board and is
        /// switched off on every error.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();        
        sadev.SAdev spektrak = new sadev.SAdev();
        Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-register buffer shared by the Modbus helpers. After ModbusReadFunction, values[0]
        /// holds the register that Start polls. ModbusMaskWriteFunction builds its write value in
        /// the same slot.
        /// </summary>
        UInt16[] values = new UInt16[1];
        
        /// <summary>
        /// Reply lines of the most recent server call. Each call overwrites it, so it must be read
        /// before the next SEND.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;

        private delegate void BarCodeEnd();

        /// <summary>
        /// Readout-protection digit ("0", "1" or "2") chosen in Start from server parameter 143. It
        /// is spliced into the final upload's option string in Test.
        /// </summary>
        private string RDP = "";


        public FormW1_WDALI01()
        {
            // The Modbus master and the board's serial line are opened once per form. Start only
            // runs later, from the Load event, so both are ready before any step uses them.
            InitializeComponent();
            // Port name and baud rate come from the settings store. A non-numeric baud rate makes
            // Convert.ToInt32 throw here, and then the form is never shown.
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")),                 8, Parity.None, StopBits.One);
            OpenCommunicationwithmodule();
        }

        //vlaknove zahajeni testu
        private void Start()
        {
            // Counts scans that produced no serial. Trace: empty scan with k=0 gives k=1 and a
            // retry; a second empty scan gives k=2 and a retry; the third closes the form. So
            // three failed scans in a row end the session.
            int k = 0;
            while (true)
            {
                // Every pass starts from a clean screen. The result button is hidden, and the
                // firmware ID/name lists that UploadChip appends to are emptied.
                BtInfo.Visible = false;
                FWID = "";
                FWNAME = "";
                // A fresh protocol and log are set up before any Writelog or Writeprotocol for the
                // new board.
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                foreach (TreeNode node in treeView1.Nodes)
                {
                    // Every step is re-enabled for the new board. Steps and ShowError uncheck
                    // nodes as they finish or fail, so without this the next board would skip
                    // them.
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                this.Text = FormStart.moduleNAME;

                findpic.FIND("automat", splitContainer5.Panel2, this.Name);

                //nacteni RDP
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Only the first reply line is examined. It is also logged, so the chosen
                // protection level can be traced later.
                Writelog("Ochrana procesoru - parametr 143: " + datafromserver[0]);
                // The order of these tests matters. "proti vyčtení a zápisu" also contains "proti
                // vyčtení", so the longer text must be tested first or it would map to "1". Any
                // reply that matches none of the texts also gives "1".
                if (datafromserver[0].Contains("žádná"))
                {
                    RDP = "0";
                }
                else if (datafromserver[0].Contains("proti vyčtení a zápisu"))
                {
                    RDP = "2";
                }
                else if (datafromserver[0].Contains("proti vyčtení"))
                {
                    RDP = "1";
                }
                else
                {
                    RDP = "1";
                }


                // Connects to the supply and powers channel 1 before the tester is reset and the
                // operator scans the board.
                StartTestRigol();
                // Mask 0xffff replaces the whole of register 10. Value 0 clears it, so the read
                // part of the helper cannot affect the result.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xffff, 0);         //Reset testeru
                // The shared serial is cleared before the scan dialog. If the dialog leaves it
                // untouched, it reads as null instead of the previous board's code.
                FormStart.qrcode = null;
                FormQRCode FORM_1 = new FormQRCode("Načti DPS");
                FORM_1.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Short serials are padded with '0' to six characters for the protocol line, e.g.
                // "123" becomes "000123". A null serial is logged as "000000".
                Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, Convert.ToChar("0")));

                // The test uses the unpadded value, so empty and null scans both land here, as
                // does a literal "000000".
                if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
                {
                    if (k < 2)
                    {
                        k++;
                        continue;
                    }
                    Close();
                    return;
                }
                else
                {
                    // Mask 0x000F replaces only bits 0-3 with 0011 and keeps the other bits.
                    // Example: a register holding 0x00A5 becomes 0x00A0 | 0x0003 = 0x00A3.
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 5, 0x000F, 0x0003); //=L REset Fixture
                    // Shown non-modally so that the loop below can keep polling the fixture while
                    // the prompt is on screen.
                    FormWhatDoNext f = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                    f.Show();
                    // Register 20 is polled every 500 ms until it reads 100 or less. DoEvents
                    // keeps the prompt responsive, because this runs on the UI thread inside Load.
                    ModbusReadFunction(MODBUSMASTER, 2, 20);
                    while (values[0] > 100)
                    {
                        ModbusReadFunction(MODBUSMASTER, 2, 20);
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }
                    // The prompt is closed before Test, which opens its own dialogs.
                    f.Close();
                    Test();
                }
                //vysledky testu
                if (FormStart.returnvalue == 1)
                {
                    // FormStart.returnvalue holds the button chosen in EndTest's final dialog,
                    // which is the last dialog Test shows. Button 1 starts the next board.
                    continue;
                }
                else if (FormStart.returnvalue == 2)
                {
                    // Buttons 2 and 3 close the form. Button 2 also sets the shared work value to
                    // "mechanical" before closing.
                    FormStart.work = "mechanical";
                    Close();
                }
                else if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    this.Close();
                }
                else if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                    //do nothing
                }
                // Every result other than 1 leaves the loop. With button 4, or an unexpected
                // value, the form stays open and idle.
                break;
            }
        }

        //hlavni cast programu
        private void Test()
        {
            // The service counter for the current fixture is raised once per tested board,
            // whichever steps then run.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // A new board starts error-free. ShowError's full handling (blink, dialog, node
            // clearing) only runs while this is false.
            error = false;
            //-------------------------------------------------------------------------------
            //ST procesor - FW nahrani - bootkod
            if (treeView1.Nodes[0].Checked == true)                             //Firmware upload ST - bootloader
            {
                // Selecting the node highlights the running step in the tree.
                treeView1.SelectedNode = treeView1.Nodes[0];
                // The whole of register 10 is set to 0x0080 before channel 1 is switched on, then
                // there is a 1 s wait before programming.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xffff, 0x0080);   //napajeni zapnuto
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(1000);
                // FormStart.FW is filled only here. Every later UploadChip call, including the
                // test and final uploads, searches the table built by this call.
                FindFWs(FormStart.moduleID);            //Najde FW a vytvori seznam FW
                Writelog("UploadChip FW - bootloader");
                // "U1a" is matched against the designation column of the firmware table. The two
                // argument strings are passed unchanged to the uploader method that UploadChip
                // picks.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);
                System.Threading.Thread.Sleep(1000);

                //znovu venci procesoru
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                // Power is cycled with 2 s off and 2 s on. The board's start-up text then sits in
                // the serial buffer, and ReadExisting collects it without waiting.
                System.Threading.Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(2000);
                string returnvalue = STLinkport.ReadExisting();
                // The bootloader counts as running only if "RUN" appeared somewhere in the text
                // buffered during the 2 s on-time.
                if (returnvalue.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
                else
                {
                    Writelog("Bootloader RUN - ERROR");
                    ShowError("Bootloader RUN - ERROR");
                }


            }
            //... firmware loading to procesor
            if (treeView1.Nodes[1].Checked == true)                             //Firmware upload ST - test
            {
                // Flashes the "U1b" image. The post-argument resets the target after programming.
                treeView1.SelectedNode = treeView1.Nodes[1];
                Writelog("UploadChip FW - test");
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);
 
                //znovu venci procesoru
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                System.Threading.Thread.Sleep(2000);
                // Same power cycle as after the bootloader. Here the board is expected to print
                // "READY".
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(2000);
                string returnvalue = STLinkport.ReadExisting();
                if (returnvalue.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    Writelog("Test aplication READY - ERROR");      //ERROR ale bez hlaseni, protoze bude testovano pres COM
                }
            }
            //...RF calibrate
            if (treeView1.Nodes[2].Checked == true)
            {
                // The analyser is connected afresh for each board, because EndTest closes it.
                treeView1.SelectedNode = treeView1.Nodes[2];
                Writelog("SA44A init");
                // Connect must succeed and SAConfig must accept the setup before any calibration
                // sweep is attempted.
                if (spektrak.Connect())
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (!spektrak.SAConfig())
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else
                    {
                        // TestRFCalibrate already colours the node and calls ShowError on failure.
                        // The repeat here changes nothing visible, because a second ShowError only
                        // switches channel 1 off while error is true.
                        if (TestRFCalibrate(treeView1.Nodes[2]))            //pri uspechu vymaže zaškrtnuti
                        {
                            treeView1.Nodes[2].Checked = false;
                            treeView1.Nodes[2].BackColor = System.Drawing.Color.LightGreen;
                        }
                        else                                                // ERROR
                        {
                            treeView1.Nodes[2].Checked = false;
                            treeView1.Nodes[2].BackColor = System.Drawing.Color.Red;
                            ShowError("TestWriteRFcalibration - ERROR");
                        }
                    }
                }
                else
                {
                    ShowError("Not possible configure spectrum analyser!");
                }

            }
            //...RF calibrate Write
            if (treeView1.Nodes[3].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];
                // Writes the value found by the calibration step to the board. If that step did
                // not run, calibrationfinal is still -1 and "-1" is sent.
                if (TestWriteRFcalibration(treeView1.Nodes[3]))            //pri uspechu vymaže zaškrtnuti
                {
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = System.Drawing.Color.LightGreen;
                }
                else                                                      // ERROR
                {
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = System.Drawing.Color.Red;
                    ShowError("TestWriteRFcalibration - ERROR");
                }
            }

            if (treeView1.Nodes[4].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[4];
                // On failure TestRFChannelUsage has already coloured the node and raised the
                // error, so only the check mark is cleared here.
                if (TestRFChannelUsage(treeView1.Nodes[4]))            //pri uspechu vymaže zaškrtnuti
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = System.Drawing.Color.LightGreen;
                }
                else                                                      // ERROR
                {
                    treeView1.Nodes[4].Checked = false;
                }
            }

            if (treeView1.Nodes[5].Checked == true)                                    //spektrogram
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                // Sweeps the wide band and lets the server judge it. CreateSpectrogram reports its
                // own failures.
                CreateSpectrogram(treeView1.Nodes[5]);
            }

            //test DALI sbernice
            if (treeView1.Nodes[6].Checked == true)                                   
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                // The boolean result is not used here. TestDALI colours the node and calls
                // ShowError itself.
                TestDALI(treeView1.Nodes[6]);
            }

            //...set RF address
            if (treeView1.Nodes[7].Checked == true)                            //naparovaní RF addr
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                // SETRFAddress returns false on server failures without raising an error, so
                // ShowError is called here to stop the remaining steps.
                if (SETRFAddress(treeView1.Nodes[7]))                        //pri uspechu vymaže zaškrtnuti
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = System.Drawing.Color.LightGreen;
                }
                else                                                       // ERROR
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = System.Drawing.Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
            }
            //...FW loading to ST processor
            if (treeView1.Nodes[8].Checked == true)                             //Firmware upload ST - Final
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                Writelog("UploadChip FW - final");
                // Final image with option bytes. The RDP digit chosen in Start is placed into the
                // option string, e.g. "RDP=2" when the server reported protection against reading
                // and writing.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[8]);
            }

            //...Tisk štítku
            if (treeView1.Nodes[9].Checked == true)                                 //dali dps a zaevidovaná
            {
               
                treeView1.SelectedNode = treeView1.Nodes[9];
                // Runs even after earlier failures if node 9 is still checked. Because ShowError
                // unchecks every node, in practice it runs only for boards without an error.
                CreateLabel(FormStart.moduleID, treeView1.Nodes[9]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            // Node 10 is never tested here. The protocol and log are uploaded by EndTest for every
            // board.
            EndTest();
        }

        private void EndTest()
        {
            // Protocol and log go to the server under the board serial together with the error
            // flag, before power is removed and the result is shown.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            // Register 10 is replaced as a whole with 0x0040 after the tests, then channel 1 is
            // switched off.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xffff, 0x0040);
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Writelog("Power disconnected.");
            // Closing the analyser here is why the calibration step reconnects for every board.
            spektrak.Close();

            if (!error)
            {
                BtInfo.BackColor = System.Drawing.Color.Green;
                BtInfo.Text = "OK";
                BtInfo.Visible = true;
            }
            else
            {
                BtInfo.BackColor = System.Drawing.Color.Red;
                BtInfo.Text = "ERROR"; 
                BtInfo.Visible = true;
                // The log is emailed only for failed boards, using the form name as
                // identification.
                email.SEND(this.Name, TbLog.Text);
            }

            // The button pressed here is what Start reads from FormStart.returnvalue: 1 for the
            // next board, 3 to close, 4 to keep the window open.
            FormWhatDoNext FORM_101 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            FORM_101.ShowDialog();           
        }

        //tisk stitku a zapis do databaze
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            if (!error)
            {
                // Register 13 is toggled twice between 0x0F00 and 0 at 100 ms intervals, and only
                // when the board has no error. ShowError uses the same register with three slower
                // toggles.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);   //zelene LED blikni
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000);  
                System.Threading.Thread.Sleep(100); 
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);    
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000); 
            }

            //ulozeni FW k DPS do databaze
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace="+addressID+"&id_fixtury="+findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The request sent FWID without its trailing comma ("12,14," becomes "12,14"; an empty
            // list stays empty). Success is only the exact reply "OK;" followed by this board's
            // serial.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                // Button2 (No) is the default, so the label is printed only on an explicit Yes.
                DialogResult dialogResult = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
                if (dialogResult == DialogResult.Yes)
                {
                    string PODTISKOTESTProvedenoNA = "Otestovano na: " + FormStart.kazetaNAME;
                    string PODTISKPN = "PN: " + FormStart.moduleID;
                    // FWNAME is the comma-joined list of uploaded image paths. Two known folder
                    // prefixes are removed so that the label shows shorter names.
                    string PODTISKSN = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                    string PODTISKOsoba = FormStart.uzivatelJmeno;
                    string PODTISK1Datum = DateTime.Now.ToString();
                    string PODTISKlinear = DPSmainserialnumber;
                    string PODTISK1SN = DPSmainserialnumber;          
                    // RFaddress is the hex text without "0x" stored by SETRFAddress. It stays
                    // unset if that step did not run in this form's session.
                    string PODTISK2V = "0x" + RFaddress;
                    string COUNT = "1";
                    string printerNAME = FormStart.printerNAME;                    
                    PrintLabelviamng PRINTLABEL = new PrintLabelviamng();
                    PRINTLABEL.Print(PODTISKOTESTProvedenoNA, PODTISKPN, PODTISKSN, PODTISKOsoba, PODTISK1Datum, PODTISKlinear, PODTISK1SN, PODTISK2V, COUNT, printerNAME);
                    node.BackColor = System.Drawing.Color.LightGreen;
                }
                else
                {
                    // Grey marks a board that was registered but not labelled.
                    node.BackColor = System.Drawing.Color.LightGray;
                }
            }
            else
            {
                // A registration failure is shown and written to the protocol, but it does not
                // call ShowError, so the error flag and the result stay unchanged.
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
            // The node is unchecked on every path, so a later pass through Test does not repeat
            // the registration.
            node.Checked = false;
        }

        //chyba v testu, otevirani panelu
        private void ShowError(string chyba)
        {
            // Channel 1 is switched off on every call, even repeated ones. This is the only part
            // that runs once error is already set.
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            // Only the first error on a board blinks, asks the operator, writes the protocol and
            // cancels the remaining steps. Later calls for the same board skip all of this.
            if (!error)
            {

                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);       //cervene LED blikni
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0F00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0000);

                FormWhatDoNext f = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                f.ShowDialog();
                // Buttons: 1 prints an error label, 3 does nothing, 4 opens the defect list. Other
                // values fall through without action.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            // Padding to 130 characters keeps both Substring calls in range.
                            // Example: "DALI bus not worked!" (20 chars) gives its text plus 40
                            // spaces in line one and 70 spaces in line two. Text beyond 130
                            // characters is not printed.
                            chyba = chyba.PadRight(130, ' ');
                            string PODTISKERROR = "ERROR: ";
                            string PODTISKERROR1 = chyba.Substring(0, 60);
                            string PODTISKERROR2 = chyba.Substring(60, 70);
                            string PODTISKOsoba = FormStart.uzivatelJmeno;
                            string PODTISK1Datum = DateTime.Now.ToString();
                            string PODTISK1SN = DPSmainserialnumber;
                            string PODTISKlinear = DPSmainserialnumber;        
                            string PODTISK2V = "ERROR";
                            string COUNT = "1";
                            string printerNAME = FormStart.printerNAME;
                            PrintLabelviamng PRINTLABEL = new PrintLabelviamng();
                            PRINTLABEL.Print(PODTISKERROR, PODTISKERROR1, PODTISKERROR2, PODTISKOsoba, PODTISK1Datum, PODTISK1SN, PODTISKlinear, PODTISK2V, COUNT, printerNAME);
                        }
                        break;
                    case 3:
                        {
                        }
                        break;

                    case 4:
                        {
                            //ukazu soubor Nastavení chyb
                            AT.FormShowDefects FORM = new AT.FormShowDefects();
                            FORM.ShowDialog();
                        }
                        break;
                }
                //zápis do protokolu
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                //zruseni vsech ostatnich testu
                foreach (TreeNode tn in treeView1.Nodes)
                {
                    // Unchecking every node makes each remaining "if Checked" block in Test skip,
                    // so the run goes straight to EndTest.
                    tn.Checked = false;
                }
                // Set last, after the dialog, so the blink-and-ask block above cannot run twice
                // for one board.
                error = true;
            }
        }

        //najde FW pro DPS k vyrobku
        private void FindFWs(string moduleid)
        {
            // The server lists this product's firmware as one ';'-separated row per line.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first line is blanked so that it is skipped like an empty row and not counted
            // below.
            datafromserver[0] = "";     //zruseni prvniho radku
            int count = 0;

            // The table is sized to the number of non-empty rows, so count ends exactly at its
            // length. Each row needs at least seven fields, because index 6 is read.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            //ulození do pole seznamu FW
            foreach (string row in datafromserver)
            {
                if (row != "")
                {
                    rozdelenaradka = row.Split(new char[] { ';' });
                    // Column 0 (field 4) is what UploadChip matches against a designation such as
                    // "U1a". Column 1 (field 3) is matched against the processor table. Column 2
                    // is the file path with '/' turned into '\'. Column 3 is the firmware ID sent
                    // to the database.
                    FormStart.FW[count, 0] = rozdelenaradka[4];     //procesor
                    FormStart.FW[count, 1] = rozdelenaradka[3];     //procesor - označení
                    FormStart.FW[count, 2] = rozdelenaradka[2].Replace("/", @"\");      //nazev firmwaru
                    FormStart.FW[count, 3] = rozdelenaradka[0];     //ID firmware
                    // Board name and ID are taken from every row, so the last row's values remain.
                    // The name goes on the success label, and the ID is used in the availability
                    // check.
                    DPSname = rozdelenaradka[6];                    //Nazev DPS
                    DPSID = rozdelenaradka[5];                      //ID DPS pro akci programovani
                    Writelog("Nalezený FW #" + count.ToString());
                    count++;
                }
            }
        }

        //prohledne fw a spusti soubor s FW
        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            // A row is used when its processor marking contains a PROCESORTYPE name and its
            // designation column contains the requested designation. Column 1 of that PROCESORTYPE
            // row names the uploader method.
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string processorvalue = FormStart.PROCESORTYPE[j, 1];

                            //chyba nemam spravnou fci k tomuto procesoru
                            if (processorvalue == "")
                            {
                                // With no uploader method listed, the step is abandoned after the
                                // message box, without ShowError, so the error flag stays
                                // unchanged.
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            //kontrola jestli deska nebyla prihlasena pro FW mimo testovaci zarizeni, na zacatku programu
                            if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                // The availability check runs only when a QR code was scanned. The
                                // reply's first line starts with an "error;N" code, or is accepted
                                // as free.
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                //odpoved error pokud v tabulce e_FW_k_programovani chybejí zaznamy pro desku a FW.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    // Codes 1, 4 and 5 are database problems that the operator
                                    // cannot resolve here, so the upload is aborted with an error.
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                //odpoved error pokud v tabulce e_FW_k_programovani uz deska byla prihlasena
                                else if (datafromserver[0].Contains("error;2"))
                                {
                                    // Codes 2 and 3 let the operator release the board from its
                                    // earlier registration. Answering No, or a release reply
                                    // without "OK", aborts with an error.
                                    DialogResult Dialog = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (Dialog == DialogResult.Yes)
                                    {
                                        string[] odpoveduvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (!odpoveduvolneni[0].Contains("OK"))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + odpoveduvolneni[0]);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                }

                                //odpoved error deska uz je nalinkovana jiný FW type=je_dps_volna
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult Dialog = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (Dialog == DialogResult.Yes)
                                    {
                                        string[] odpoveduvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", "") , "ERROR");
                                        if (!odpoveduvolneni[0].Contains("OK"))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + odpoveduvolneni[0]);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                }
                                //odpoved error empty field type
                                else if (datafromserver[0].Contains("error;4"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;5"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    break;
                                }

                                // GetMethod(string) finds public methods only, so each name in the
                                // processor table must match a public method here with three
                                // string parameters returning int, like UploadSTlink. A name that
                                // matches nothing gives null, and the Invoke call then throws.
                                Type type = this.GetType();
                                MethodInfo method = type.GetMethod(processorvalue);
                                // A return value of 1 is success. Any other value marks the upload
                                // failed and raises the error.
                                if ((int)method.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs }) == 1)
                                {
                                    Writeprotocol("FW ", FormStart.FW[i, 2].ToString(), "OK");
                                    // IDs and paths are appended with a trailing comma. After the
                                    // bootloader and final uploads FWID reads e.g. "12,14,", and
                                    // CreateLabel strips the last comma before sending it.
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    node.BackColor = System.Drawing.Color.LightGreen;
                                    node.Checked = false;
                                    return;       //odesilaui se jen jednou protoze viceu software muze byt v nekterych deskach pro ruzne funkce s ruznym SW znacenim
                                }
                                else
                                {
                                    Writeprotocol("FW ", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                                    node.BackColor = System.Drawing.Color.Red;
                                    node.Checked = false;
                                    ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no upload succeeded; a board not failed yet had no row for the designation
            // and a known processor type, so nothing was uploaded.
            ShowError("Nebyl nalezen FW " + oznaceninaDPS + " pro výrobek " + FormStart.moduleID);
        }

        //nahrani firmware pres stlink
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            //nalezeni potrebnych procesoru, pripadne databaze , kde je ulozen ...
            STLINK st = new STLINK();
            // FoundFW is given the designation and leaves the chosen image path in lastfirmware.
            st.FoundFW(oznaceniprocesoru);
            //kopirovani firmware do temp
            string temppath = Path.GetDirectoryName(st.lastfirmware);
            // The image is copied, with overwrite, into a fixed local temp folder, and programming
            // runs from the copy. The logged line is the exact command-line content.
            File.Copy(st.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(st.lastfirmware), true);
            Writelog("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(st.lastfirmware) + " " + preargs + " " + postargs);
            st.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(st.lastfirmware), preargs, postargs);
            // The uploader's exit code decides the result: 0 returns 1 (success), anything else
            // returns 0. These are the values UploadChip tests.
            if (st.exitcode == 0)
            {
                Writelog("Processor ST upload OK.");
                return 1;
            }

            else
            {
                Writelog("Processor ST upload ERROR.");
                return 0;
            }
        }

        //nastaveni fci formu  
        void Form_Load(object sender, EventArgs e)
        {
            // The whole multi-board loop runs inside the Load handler on the UI thread. Every
            // DoEvents call in the helpers is what keeps the window repainting meanwhile.
            Start();
        }

        void StartTestRigol()
        {
            /////////prijem spusteni programu
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            System.Threading.Thread.Sleep(100);
            // "*IDN?" is the standard SCPI identification query. The supply is configured only if
            // the reply names the expected model.
            RIGOLDP832A.writeLine("*IDN?");
            string returnvalue = RIGOLDP832A.readLine();
            if (returnvalue.Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");

                // Channel 1 is limited to 1 A at 24 V and switched on, with 100 ms between
                // commands. The 2 s pause lets the board power up before the tester reset and the
                // scan.
                RIGOLDP832A.writeLine(":INST CH1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(100);
                Writelog("Power source mode:CH1,24V,1A,ON");
                System.Threading.Thread.Sleep(2000);
            }
            else
            {
                // A missing supply only produces a warning. Start continues, and the later output
                // commands are still sent.
                TbLog.AppendText(System.DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }
        //uzavreni formu - uzavreni vsech portu
        void Form_Closed(object sender, FormClosedEventArgs e)
        {
            // Ports are closed first, then both supply channels are set to 0 V / 0 A before the
            // supply is released, so the fixture is left unpowered when the form closes.
            MODBUSMASTER.Close();
            STLinkport.Close();
            spektrak.Close();
            /////////predani zpravu zdroji
            RIGOLDP832A.writeLine(":INST CH1");     
            RIGOLDP832A.writeLine(":CURR 0.0");
            RIGOLDP832A.writeLine(":VOLT 0.0");
            RIGOLDP832A.writeLine(":INST CH2");
            RIGOLDP832A.writeLine(":CURR 0.0");
            RIGOLDP832A.writeLine(":VOLT 0.0");
            RIGOLDP832A.writeLine(":SYST:LOC"); //uvolneni dalkoveho ovladani
            RIGOLDP832A.Close();
        }
        #endregion

        #region "Protokol ini, click"
        //Zahajeni testu
        void CreateProtokol()
        {
            // Replaces the protocol text with a header and writes the operator name as its first
            // entry.
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }

        //otevreni panelu, kde sou popsany spravne funkce, nakliknuti na obrazek
        void OpenPictures(object sender, EventArgs e)
        {
            // Click handler for pictures. It opens the picture's file location with the shell's
            // default program and ignores senders that are not PictureBoxes.
            PictureBox Pb = sender as PictureBox; //typecast
            if (Pb != null)
            {
                System.Diagnostics.Process.Start(Pb.ImageLocation);
            }
        }
        
        #endregion

        #region "Controls Writelog
        void Writelog(string message)
        {
            // CR and LF become spaces, so each entry is exactly one log line. E.g. "a\r\nb" is
            // logged as "a  b".
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            // DoEvents lets the log repaint during long blocking steps such as sweeps and uploads.
            Application.DoEvents();
            TbLog.Refresh();
        }

        void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string text = fce + ": " + message;
            // Each entry is padded to a 60-character column so that the status lines up. E.g.
            // "DALI: DALI bus" (14 chars) gets 46 spaces before "|OK|". Longer text gets no
            // padding, because the loop runs zero times.
            int delka = 60 - text.Length;
            string text2 = text;
            for (int i = 0; i < delka; i++)
            {
                text2 = text2 + " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + text2 + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking the log moves the splitter to 700, giving the log most of the width.
            // Clicking the protocol (below) moves it to 100.
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }

        void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }

        void OpenCommunicationwithmodule()
        {
            // Both branches apply the same settings. An open port is closed first so that a
            // changed port name from the settings takes effect.
            if (STLinkport.IsOpen == false)
            {
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = System.IO.Ports.Parity.None;
                STLinkport.StopBits = System.IO.Ports.StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }
            else
            {
                STLinkport.Close();
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = System.IO.Ports.Parity.None;
                STLinkport.StopBits = System.IO.Ports.StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;

                STLinkport.Open();
            }
        }

        #endregion

        #region "MyLib UCA uzitnostni funkce modulu. . . "        

        //NÁZEV FUNKCE
        //fce: TestRFCalibrate  (+Master nezbytny)
        //popis: test hodnoty RF Calibration, cyklus s krokováním pro výpočet RF OUTPUT
        //dataREC:                          	
        //			posílám příkaz			čekám na odpoveď
        //krok1)	OutputRf ON	             	N1
        //k dalsimu kroku jdu, pokud je spravna odpoved
        //---------------
        bool TestRFCalibrate(TreeNode node)
        {
            // diffmin starts far above the 2000 Hz pass limit, so any exit path that never records
            // a measurement fails. The sentinel values set on early exits (1e6, 1e7, 1e8) all fail
            // as well.
            float frequence = 0, amplitude = 0, diffmin = 1e7f, diff = 0, diffHz = 0;
            int i;
            //odeslani request na set RF OUTPUT
            var odpoved = function_UCA(UCA_FC.SetRFNosna, "1");               //vrati value pokud je connect ok
            // The reply must be exactly the echoed command plus the board's answer. If the carrier
            // does not switch on, no sweep runs and the test fails through diffmin.
            if (odpoved != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + odpoved);
            }
            else
            {
                // The search starts at calibration value 20, aiming for a carrier at 867.95 MHz
                // (fk0).
                int i2 = 20;
                float fk0 = 8.6795e8f;

                calibrationfinal = -1;
                // Up to 32 steps. Each step sets the calibration value, waits 400 ms, then
                // measures the strongest peak.
                for (i = 0; i < 32; i++)
                {
                    Writelog("");
                    function_UCA(UCA_FC.SetRFCal, i2.ToString());        //nastaveni kalibracni hodnoty
                    
                    System.Threading.Thread.Sleep(400);
                    int j = 3;
                    // Up to three sweeps until a peak of at least -90 dBm is found. If it is still
                    // below that, the carrier counts as missing.
                    do
                    {
                        if (j > 0)
                        {
                            spektrak.saGetMax(ref frequence, ref amplitude);       //vyhledani na spektrumanaliyozru
                            j--;
                        }
                        else
                        {
                            break;
                        }
                    } while (amplitude < -90);
                    
                    if (amplitude < -90)
                    {
                        Writelog("No carrier found");
                        diffmin = 1e6f;
                        break;
                    }

                    diff = frequence - fk0;
                    diffHz = diff;
                    if (diffHz < 0)
                    {
                        diffHz = -diffHz;
                    }
                    var msg = string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", i2, (frequence / 1e6f), amplitude, diff);
                    Writelog(msg);
                    // The best value so far is kept. The search stops at the first step that does
                    // not come closer to the target than the best, so the stored result is the
                    // closest value seen.
                    if (diffHz < diffmin)
                    {
                        diffmin = diffHz;
                        calibrationfinal = i2;
                        frekvencefinal = frequence;
                        amplitudefinal = amplitude;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }

                    //pocet kroku kalibrace
                    diffHz = diffHz / 1500f;
                    // Step size is |diff|/1500 Hz when that exceeds 2, otherwise one. A carrier
                    // above the target raises the value, below lowers it. Example: 867.962 MHz
                    // gives diff = +12000 Hz, 12000/1500 = 8, so 20 becomes 28; -2000 Hz gives
                    // 1.33, so one step down to 19.
                    if (diff > 0)
                    {
                        if (diffHz > 2)
                        {
                            i2 = i2 + (int)diffHz;
                        }
                        else
                        {
                            i2 = i2 + 1;
                        }

                        // The value must stay within 0..63. Leaving the range ends the search with
                        // a failing sentinel.
                        if (i2 > 63)
                        {
                            diffmin = 1e8f;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }
                    else
                    {
                        if (diffHz > 2)
                        {
                            i2 = i2 - (int)diffHz;  //pokud je velky rozdil, provest vice kroku
                        }
                        else
                        {
                            i2 = i2 - 1;
                        }
                        if (i2 < 0)
                        {
                            diffmin = 1e7f;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }                        
                    }
                }
                // When the loop runs all 32 steps, i ends at 32, so the step count printed is 33.
                Writelog("Aproximation steps: -----------" + (i + 1).ToString()  + "-----------");
                Writelog("Frequency  : " + String.Format("{0:N6}", frekvencefinal/1e6f) + " MHz");
                Writelog("Calibration: " + calibrationfinal.ToString());
                Writelog("Level      : "+ String.Format("{0:N1}", amplitudefinal) + "dBm");
            }
            // The carrier is switched off on every path, including failed searches, before the
            // result is judged.
            odpoved = function_UCA(UCA_FC.SetRFNosna, "0");               //vrati value pokud je connect ok
            var expectedodpoved = "N0\r\nN 0\r\n";
            if (odpoved != expectedodpoved)
            {
                Writelog("ERROR command N0");
            }


            // Passes only if the best carrier was within 2000 Hz of the target. The calibration
            // value found stays in calibrationfinal for the write step.
            if (diffmin < 2000)
            {
                Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal/1e6f, amplitudefinal), "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
                node.Checked = false;
                return true;

            }
            else
            {
                Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal/1e6f, amplitudefinal), "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                FormWhatDoNext FORM_1 = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit" , "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                FORM_1.ShowDialog();
                return false;
            }
        }
        //---------------



        string function_UCA(UCA_FC funkce, string data = "")
        {
            // Maps each command kind to the helper that builds its text and reads the reply. Every
            // helper returns a string, and callers compare it with the expected echo text.
            switch (funkce)
            {
                case UCA_FC.Connect:
                    {
                        return spustMaster(data);
                    }
                case UCA_FC.Close:
                    {
                        return MasterClose();
                    }
                case UCA_FC.ReadRegister:
                    {
                        return ReadRegister(data);
                    }
                case UCA_FC.WriteRegister:
                    {
                        return WriteRegister(data);
                    }
                case UCA_FC.ReadRFCal:
                    {
                        return ReadRFCal();
                    }
                case UCA_FC.WriteRFCal:
                    {
                        return WriteRFCal(data);
                    }
                case UCA_FC.ReadADCal:
                    {
                        return ReadADCal();
                    }
                case UCA_FC.ReadDALI:
                    {
                        return ReadDALI();
                    }
                case UCA_FC.WriteADCal:
                    {
                        return WriteADCal(data);
                    }
                case UCA_FC.ReadValue:
                    {
                        return ReadValue();
                    }
                case UCA_FC.SetRFRx:
                    {
                        return SetRFRx(data);
                    }
                case UCA_FC.SetRFNosna:
                    {
                        return SetNosna(data);
                    }
                case UCA_FC.SetRFCal:
                    {
                        return SetRFCal(data);
                    }
                case UCA_FC.SetECHO:
                    {
                        return SetECHO(data);
                    }
                case UCA_FC.ReadSN:
                    {
                        return ReadSN();
                    }
                case UCA_FC.WriteSN:
                    {
                        return WriteSN(data);
                    }
                case UCA_FC.SetLCD:
                    {
                        return SetLCD();
                    }
                case UCA_FC.ClearLCD:
                    {
                        return ClearLCD();
                    }
                case UCA_FC.Reset:
                    {
                        return Reset();
                    }
                case UCA_FC.Read:
                    {
                        return Read_UCA();
                    }
                case UCA_FC.LowEnergy:
                    {
                        return Write_UCA("P1");
                    }
                case UCA_FC.SetRFModulation:
                    {
                        return SetModulation(data);
                    }
                default:
                    {
                        return "Error command.";
                    }
            }
        }

        private string ReadRegister(string data)
        {
            // Any stale input is drained first so that the reply read next belongs to this
            // command. This helper reads without waiting, so only what has already arrived is
            // returned.
            Read_UCA_buffer();
             Write_UCA("R "+data);
             pom1 = Read_UCA();
             // Replies shorter than two characters are returned unchanged. Longer ones lose their
             // first two characters.
             if (pom1.Length < 2)
             { return pom1; }
             else return pom1.Substring(2);
        }


        private string WriteRegister(string data)
        {
            Read_UCA_buffer();
            Write_UCA("W "+data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            { return pom1; }
            else return pom1.Substring(2);
        }

        private string ReadRFCal()
        {
            Read_UCA_buffer();
            Write_UCA("C");
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            { return pom1; }
            else return pom1.Substring(2);
        }
        
        /// <summary>
        /// Sends "C" followed by the value, e.g. "C28", and waits 100 ms. The full reply, including
        /// the echo, is returned so that TestWriteRFcalibration can compare it as a whole.
        /// </summary>
        private string WriteRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("C"+data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }
        private string ReadADCal()
        {
            Read_UCA_buffer();
            // Waits 50 ms after the command before reading. The DALI read below uses the same
            // pattern.
            Write_UCA("M");
            System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }
        private string ReadDALI()
        {
            Read_UCA_buffer();
            Write_UCA("D");
            System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }

        private string WriteADCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("M"+data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }
        private string ReadValue()
        {
             Read_UCA_buffer();
             Write_UCA("A");
             // This reading waits 1.5 s before the reply is collected, the longest wait of these
             // helpers.
             System.Threading.Thread.Sleep(1500);
             pom1 = Read_UCA();
             if (pom1.Length < 2)
             { return pom1; }
             else return pom1.Substring(2);
        }
        private string SetRFRx(string data)
        {
            Read_UCA_buffer();
            // Only "1" and "0" are accepted. Anything else returns an error text without sending,
            // although the input buffer has already been drained. The 500 ms wait is longer than
            // the carrier and modulation commands get.
            if (data == "1")
            {
                Write_UCA("F1");
            }
            else if (data == "0")
            {
                Write_UCA("F0");
            }
            else return "error input value";
            System.Threading.Thread.Sleep(500);
            return Read_UCA();
        }
        /// <summary>
        /// "N1" or "N0" switches the carrier. TestRFCalibrate expects the reply "N1\r\nN 1\r\n".
        /// </summary>
        private string SetNosna(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("N1");
            }
            else if (data == "0")
            {
                Write_UCA("N0");
            }
            else return "error input value";
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }


        /// <summary>
        /// "X1" or "X0" switches modulation, with the same "1"/"0" rule and a 100 ms wait.
        /// </summary>
        private string SetModulation(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("X1");
            }
            else if (data == "0")
            {
                Write_UCA("X0");
            }
            else return "error input value";
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }
        
        /// <summary>
        /// Sends "O" followed by the calibration value during the search. The reply is returned but
        /// not checked by TestRFCalibrate.
        /// </summary>
        private string SetRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("O"+data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }
        private string SetECHO(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("E 1");
            }
            else if (data == "0")
            {
                Write_UCA("E 0");
            }
            else return "error input value";
            System.Threading.Thread.Sleep(200);
            return Read_UCA();
        }
        private string ReadSN()
        {
            Read_UCA_buffer();
            Write_UCA("S");
            System.Threading.Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            { return pom1; }
            else return pom1.Substring(2);
        }

        /// <summary>
        /// Sends "S" followed by the value. SETRFAddress uses it to store the RF address as a
        /// decimal number.
        /// </summary>
        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            System.Threading.Thread.Sleep(200);
            return Read_UCA();
        }

        /// <summary>
        /// Reset and the display commands return fixed text without reading a reply, so they cannot
        /// report failure.
        /// </summary>
        private  string Reset()
        {
            Read_UCA_buffer();
            Write_UCA("B 1");
            return "Reset sended.";
        }
        
        private  string SetLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 1");
          
            return "1";
        }

        private  string ClearLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 0");
           
            return "0";
        }       
        #endregion
        private string Read_UCA_buffer()
        {
            // Text still waiting before a command is logged as unexpected and returned. Callers
            // discard it; reading it is what clears the line for the next reply.
            string odpoved = Read_UCA();
            if (odpoved != "")
            {
                Writelog("Error bad text: \"" + odpoved + "\"");
            }
            else
            {
                odpoved = "";
            }
            return odpoved;
        }

        private string Write_UCA(string data)
        {
            // On a closed port nothing is sent and "" is returned. Commands end with CRLF.
            if (!STLinkport.IsOpen)
            {
              return "";
            }
            else
            {
                STLinkport.Write(data + "\r\n");
                Writelog("Write: \"" + data + "\"");
                this.Refresh();
                return data;
            }
        }

        private string Read_UCA()
        {
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            else
            {
                // ReadExisting returns only what is already buffered, so each caller's Sleep
                // decides how much of the reply arrives.
                string m = STLinkport.ReadExisting();
                Writelog("Read: \"" + m + "\"");
                //zobrazim jen do konce prvniho radku
                int eolpos = m.IndexOf(" \r\n");
                if (eolpos > -1) m = m.Substring(0, eolpos);
                return m;
            }
        }

        /// <summary>
        /// Command kinds accepted by function_UCA.
        /// </summary>
        private enum UCA_FC
        {
            Connect,
            Close,
            ReadRegister,
            WriteRegister,
            ReadRFCal,
            WriteRFCal,
            ReadADCal,
            ReadDALI,
            WriteADCal,
            ReadValue,
            SetRFRx,
            SetRFNosna,
            SetRFCal,
            SetECHO,
            ReadSN,
            WriteSN,
            SetLCD,
            ClearLCD,
            Reset,
            Read,
            LowEnergy,
            SetRFModulation
        }

        private string spustMaster(string com)
        {
            // A closed port is configured from the given name at 115200 8N1, reopened, and both
            // buffers are discarded. Any exception returns "0".
            if (!STLinkport.IsOpen)   //neni otevreny com
            {
                try
                {
                    //spusteni
                    STLinkport.PortName = com;
                    STLinkport.BaudRate = 115200;
                    STLinkport.DataBits = 8;
                    STLinkport.Parity = System.IO.Ports.Parity.None;
                    STLinkport.StopBits = System.IO.Ports.StopBits.One;
                    STLinkport.WriteBufferSize = 30000;

                    STLinkport.Close();
                    STLinkport.Open();
                    STLinkport.DiscardOutBuffer();
                    STLinkport.DiscardInBuffer();
                    Writelog("Spusten com pro mastra");
                                        
                    // The 10 s read timeout is set after opening. Leftover input is read and
                    // discarded before "1" is returned.
                    STLinkport.ReadTimeout = 10000;
                    STLinkport.ReadExisting();  //vycteni prazdneho portu
                    return "1";
                }
                catch
                {
                    Writelog("Nepodarilo se spustit com pro mastra");
                    return "0";
                }
            }
            else                      //jestlize jedem znovu vypiname a zapinaný
            {
                // An already open port is only closed and reopened with its current settings.
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();
                STLinkport.Open();

                return "1";
            }

        }

        private string MasterClose()
        {
            try
            {
                STLinkport.Close();
                Writelog("Master Zavren.");
                return "1";
            }
            catch
            {
                Writelog("Nepodarilo se Zavrit com pro mastra");
                return "0";
            }
        }

        //--------------
        //-----------------------------------------------
        //NÁZEV FUNKCE
        //fce:  TestWriteRFcalibration
        //popis: Write RF Calibration: 28, 
        //dataREC:                          	
        //			posílám příkaz			čekám na odpoveď
        //krok1)	cal 28                      C28
        //---------------
        bool TestWriteRFcalibration(TreeNode node)
        {
            // Uses calibrationfinal from TestRFCalibrate. The expected reply for 28 is "C28\r\nC
            // 28\r\n", the echo plus the board's answer.
            var datatosend = calibrationfinal.ToString();

            string odpoved = function_UCA(UCA_FC.WriteRFCal, datatosend);               //vrati value pokud je connect ok
            string odpoved2 = "C" + datatosend + "\r\nC " + datatosend + "\r\n";
            Writelog("Požadovaná odpověď: " + odpoved2 + ", vyčtená odpoveď: " + odpoved);
         
            //test zda se povedlo nahrat kalibraci
            if (odpoved != odpoved2)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext FORM_1 = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                FORM_1.ShowDialog();
                return false;
            }
            else
            {
                Writeprotocol("SET", "Save RF Calibration: "+calibrationfinal.ToString(), "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
                node.Checked = false;
                return true;
            }
        }
        //---------------
        //-----------------------------------------------
        //NÁZEV FUNKCE
        //fce:  TestRfChannelUsage
        //popis: krok1) RF zapnuto v klidu, kontrola zda je v klidu interferencni linka do -70dB
        //       krok2) Rx zapnuto, kontrola zda je do okoli linky alespon -20dB
        //       krok3) Rx vypnoto, vypnuti modulace
        //dataREC:                          	
        //			posílám příkaz			čekám na odpoveď
        //krok1)	OutputRf ON	             	N1
        //k dalsimu kroku jdu, pokud je spravna odpoved
        //---------------
        bool TestRFChannelUsage(TreeNode node)
        {
            //cerna
            float Frequence = 0, Amplitude = 0;
          
            //zelena
            float FrequenceMaxLo = 0, AmplitudeMaxLo = 0;
            // Each measurement returns the peak in a lower band, the centre and an upper band. The
            // checks compare the side peaks with the centre peak.
            float FrequenceMaxMax = 0, AmplitudeMaxMax = 0;
            float FrequenceMaxHi = 0, AmplitudeMaxHi = 0;
            
            //zapinam modulaci
            string odpoved = function_UCA(UCA_FC.SetRFModulation, "1");
            // Modulation must switch on with the exact echo text, otherwise the step fails before
            // any sweep.
            if (odpoved != "X1\r\nX 1\r\n")                //vrati value pokud je connect ok
            {
                Writelog("Invalid response on Modulation ON, resp: " + odpoved);
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Modulation ON");
                return false;
            }
            else
            {
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref FrequenceMaxLo, ref AmplitudeMaxLo, ref FrequenceMaxMax, ref AmplitudeMaxMax, ref FrequenceMaxHi, ref AmplitudeMaxHi);
                Writelog(String.Format("chb 1: "));
                Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", (FrequenceMaxLo / 1e6f)) + " MHz");
                Writelog("Level Lo              : " + String.Format("{0:N1}", AmplitudeMaxLo) + "dBm");
                Writelog("Level Lo Rel          : " + String.Format("{0:N1}", (AmplitudeMaxLo - AmplitudeMaxMax)) + "dBm");
                Writelog("Frequency Max Center  : " + String.Format("{0:N6}", (FrequenceMaxMax / 1e6f)) + " MHz");
                Writelog("Level Center          : " + String.Format("{0:N1}", AmplitudeMaxMax) + "dBm");
                Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", (FrequenceMaxHi / 1e6f)) + " MHz");
                Writelog("Level Hi              : " + String.Format("{0:N1}", AmplitudeMaxHi) + "dBm");
                Writelog("Level Hi Rel          : " + String.Format("{0:N1}", (AmplitudeMaxHi - AmplitudeMaxMax)) + "dBm");

                //Vyhodnoceni
                if (AmplitudeMaxHi - AmplitudeMaxMax < -30 && AmplitudeMaxLo - AmplitudeMaxMax < -30)
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (AmplitudeMaxLo - AmplitudeMaxMax), (AmplitudeMaxHi - AmplitudeMaxMax)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (AmplitudeMaxLo - AmplitudeMaxMax), (AmplitudeMaxHi - AmplitudeMaxMax)), "ERROR");
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext FORM_1 = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FORM_1.ShowDialog();
                    return false;

                }
                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref FrequenceMaxLo, ref AmplitudeMaxLo, ref FrequenceMaxMax, ref AmplitudeMaxMax, ref FrequenceMaxHi, ref AmplitudeMaxHi);
                Writelog(String.Format("chb 2: "));
                Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", (FrequenceMaxLo / 1e6f)) + " MHz");
                Writelog("Level Lo              : " + String.Format("{0:N1}", AmplitudeMaxLo) + "dBm");
                Writelog("Level Lo Rel          : " + String.Format("{0:N1}", (AmplitudeMaxLo - AmplitudeMaxMax)) + "dBm");
                Writelog("Frequency Max Center  : " + String.Format("{0:N6}", (FrequenceMaxMax / 1e6f)) + " MHz");
                Writelog("Level Center          : " + String.Format("{0:N1}", AmplitudeMaxMax) + "dBm");
                Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", (FrequenceMaxHi / 1e6f)) + " MHz");
                Writelog("Level Hi              : " + String.Format("{0:N1}", AmplitudeMaxHi) + "dBm");
                Writelog("Level Hi Rel          : " + String.Format("{0:N1}", (AmplitudeMaxHi - AmplitudeMaxMax)) + "dBm");

                //Vyhodnoceni
                if (AmplitudeMaxHi - AmplitudeMaxMax < -36 && AmplitudeMaxLo - AmplitudeMaxMax < -36)
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (AmplitudeMaxLo - AmplitudeMaxMax), (AmplitudeMaxHi - AmplitudeMaxMax)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (AmplitudeMaxLo - AmplitudeMaxMax), (AmplitudeMaxHi - AmplitudeMaxMax)), "ERROR");
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext FORM_1 = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FORM_1.ShowDialog();
                    return false;
                }

                spektrak.SAConfig5chBW();
                // This measurement also fills the spectrogram field through ref. CreateSpectrogram
                // later refills it with its own sweep.
                spektrak.saGetMax5ChBW(ref FrequenceMaxLo, ref AmplitudeMaxLo, ref FrequenceMaxMax, ref AmplitudeMaxMax, ref FrequenceMaxHi, ref AmplitudeMaxHi, ref spectrogram);
                Writelog(String.Format("chb 5: "));
                Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", (FrequenceMaxLo / 1e6f)) + " MHz");
                Writelog("Level Lo              : " + String.Format("{0:N1}", AmplitudeMaxLo) + "dBm");
                Writelog("Level Lo Rel          : " + String.Format("{0:N1}", (AmplitudeMaxLo - AmplitudeMaxMax)) + "dBm");
                Writelog("Frequency Max Center  : " + String.Format("{0:N6}", (FrequenceMaxMax / 1e6f)) + " MHz");
                Writelog("Level Center          : " + String.Format("{0:N1}", AmplitudeMaxMax) + "dBm");
                Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", (FrequenceMaxHi / 1e6f)) + " MHz");
                Writelog("Level Hi              : " + String.Format("{0:N1}", AmplitudeMaxHi) + "dBm");
                Writelog("Level Hi Rel          : " + String.Format("{0:N1}", (AmplitudeMaxHi - AmplitudeMaxMax)) + "dBm");

                //Vyhodnoceni
                if (AmplitudeMaxHi - AmplitudeMaxMax < -36 && AmplitudeMaxLo - AmplitudeMaxMax < -36)
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (AmplitudeMaxLo - AmplitudeMaxMax), (AmplitudeMaxHi - AmplitudeMaxMax)), "OK");
                                                                   
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (AmplitudeMaxLo - AmplitudeMaxMax), (AmplitudeMaxHi - AmplitudeMaxMax)), "ERROR");
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext FORM_1 = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FORM_1.ShowDialog();
                    return false;
                }

                //emisni zareni > 1GHz
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref Frequence, ref Amplitude);
                Writelog(String.Format("emission > 1 GHz: "));
                Writelog("Frequency Max         : " + String.Format("{0:N6}", (Frequence / 1e6f)) + " MHz");
                Writelog("Level                 : " + String.Format("{0:N1}", Amplitude) + "dBm");
                // Transmit emission above 1 GHz is an absolute limit: the strongest peak must be
                // below -30 dBm.
                if (Amplitude < -30)
                {
                    Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (Frequence/1e6f), Amplitude), "OK");

                }
                else
                {
                    Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (Frequence / 1e6f), Amplitude), "ERROR");
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext FORM_1 = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FORM_1.ShowDialog();
                    return false;
                }
                
            }
            //vypinam modulaci
            odpoved = function_UCA(UCA_FC.SetRFModulation, "0");
            var expectedodpoved = "X0\r\nX 0\r\n";
            // The modulation-off echo is only logged on mismatch and does not fail the step.
            if (odpoved != expectedodpoved)
            {
                Writelog("ERROR command X0");
            }

            //zapinam prijem
            odpoved = function_UCA(UCA_FC.SetRFRx, "1");
            // Receive mode must switch on with the exact echo text before the receive emission
            // checks.
            if (odpoved != "F1\r\nF 1\r\n")                //vrati value pokud je connect ok
            {
                Writelog("Invalid response on Rx ON, resp: " + odpoved);
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Rx ON");
                return false;
            }
            else
            {
                             
                //emisni zareni < 1GHz
                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref Frequence, ref Amplitude);
                Writelog(String.Format("emission < 1 GHz: "));
                Writelog("Frequency Max         : " + String.Format("{0:N6}", (Frequence / 1e6f)) + " MHz");
                Writelog("Level                 : " + String.Format("{0:N1}", Amplitude) + "dBm");
                
                // In receive mode the peak below 1 GHz must be under -57 dBm, and the peak above 1
                // GHz (below) under -47 dBm.
                if (Amplitude < -57)
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", Frequence / 1e6f, Amplitude), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", Frequence / 1e6f, Amplitude), "ERROR");
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;                    
                    ShowError("Rx Emission Error");
                    FormWhatDoNext FORM_1 = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FORM_1.ShowDialog();
                    return false;
                }

                //emisni zareni > 1GHz                
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref Frequence, ref Amplitude);
                Writelog(String.Format("emission > 1 GHz: "));
                Writelog("Frequency Max         : " + String.Format("{0:N6}", (Frequence / 1e6f)) + " MHz");
                Writelog("Level                 : " + String.Format("{0:N1}", Amplitude) + "dBm");
                
                //beriem, ze max emisni zareni pro Rx je -47
                if (Amplitude < -47)
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", Frequence / 1e6f, Amplitude), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", Frequence / 1e6f, Amplitude), "ERROR");
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;                    
                    ShowError("Rx Emission Error");
                    FormWhatDoNext FORM_1 = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FORM_1.ShowDialog();
                    return false;
                }
            }           

            // Anything the board sent during the sweeps is discarded so that the Rx-off reply is
            // read on its own.
            STLinkport.ReadExisting();

            //vypinam Rx
            odpoved = function_UCA(UCA_FC.SetRFRx, "0");
            expectedodpoved = "F0\r\nF 0\r\n";
            if (odpoved != expectedodpoved)
            {
                Writelog("ERROR command F0");
            }
            else
            {
                Writelog("Ukončení měření emisí.");
            }

            // The node turns green only after every measurement passed. The receive-off echo is
            // logged but not judged.
            node.BackColor = System.Drawing.Color.LightGreen;
            node.Checked = false;
            return true;
        }
        //---------------
        
        //-----------------------------------------------
        //NÁZEV FUNKCE
        //fce: TestDALI
        //popis: kontrola DALI sbernice
        //dataREC:     
        //----------------- 
        bool TestDALI(TreeNode node)
        {
            // Sends "D" and passes if the reply contains "D OK".
            string odpoved = function_UCA(UCA_FC.ReadDALI, "");               //vrati value pokud je connect ok        
            Writelog("Vyčtená odpoveď   : " + odpoved);            
            if (odpoved.Contains("D OK"))
            {
                Writeprotocol("DALI", "DALI bus", "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("DALI", "DALI bus", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("DALI bus not worked!");
                FormWhatDoNext FORM_1 = new FormWhatDoNext("Nefunkční DALI sběrnice!", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                FORM_1.ShowDialog();
                return false;
            }
        }

        //----------------- 


        private void ModbusReadFunction(Modbus_Poll_CS.modbus MODBUS, byte address, UInt16 register)
        {
            // Register numbers are 1-based here and sent 0-based, e.g. register 20 is read at
            // address 19. One holding register is read into values[0].
            MODBUS.SendFc3(address, Convert.ToUInt16(register - 1), (UInt16)1, ref values);
        }

        private void ModbusMaskWriteFunction(Modbus_Poll_CS.modbus MODBUS, byte address, UInt16 register, UInt16 mask, UInt16 setvalue)
        {
            // Read-modify-write: new = (old & ~mask) | setvalue. Bits of setvalue outside the mask
            // are set as well.
            MODBUS.SendFc3(address, Convert.ToUInt16(register - 1), (UInt16)1, ref values);
            values[0] &= (UInt16)~mask;
            values[0] |= (UInt16)setvalue;
            if (MODBUS.readerror)
            {
                Writelog(MODBUS.modbusStatus);
                // With a full mask the old value is fully replaced, so a read error is logged and
                // the write still goes out. With a partial mask the write is skipped, because the
                // kept bits would be unknown.
                if (mask != 0xffff) return;
            }
            MODBUS.SendFc16(address, Convert.ToUInt16(register - 1), (UInt16)1, values);
            if (MODBUS.writeerror)
            {
                Writelog(MODBUS.modbusStatus);
            }
        }


        bool SETRFAddress(TreeNode node)
        {
            //nacteni RFaddr ze serveru
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            //pokud nenasle error ale prideleno RF
            rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
            // The server reply is "OK;" followed by a hex address. Anything else ends the step
            // without writing to the board.
            if (rozdelenaradka[0].Contains("OK"))
            {
                //SERVER ouput je 0xFFFFFFFFFF
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                //prevod z HEX na DEC UCA
                string Hex = Convert.ToString(Convert.ToInt32(rozdelenaradka[1].ToString(), 16));
                Writelog("Get RFaddres : " + RFaddress);
                //zapis do UCA
                STLinkport.DiscardInBuffer();
                // Both serial buffers are emptied so that the reply compared below contains only
                // the address write.
                STLinkport.DiscardOutBuffer();
                //odeslani adresy
                string odpoved = function_UCA(UCA_FC.WriteSN, Hex);
                // Convert.ToInt32 with base 16 accepts a leading "0x". The decimal text is what
                // the board receives, e.g. "0x1A2B" becomes "6699" and the expected reply starts
                // "S6699\r\nS 6699". Contains allows extra trailing text.
                string expodpoved = "S" + Hex + "\r\nS " + Hex;
                Writelog("Požadovaná odpověď: " + expodpoved);
                Writelog("Vyčtená odpoveď   : " + odpoved);
                
                if (odpoved.Contains(expodpoved))
                {
                    //naparovani i na server
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    // The address is confirmed on the server only after the board accepted it. A
                    // rejection there returns false without colouring the node.
                    rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
                    if (rozdelenaradka[0].Contains("OK"))
                    {
                        Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                        return true;
                    }
                    else
                    {
                        Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                        Writelog(rozdelenaradka[0]);
                        return false;
                    }
                }
                else
                {
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext FORM_1 = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FORM_1.ShowDialog();
                    return false;
                }
            }
            else
            {
                Writelog("RFaddres not generated.");
                return false;
            }
        }

        /// <summary>
        /// The wide sweep is centred at 2.0125 GHz with a 3.975 GHz span, which is 25 MHz to 4 GHz,
        /// at 100 kHz resolution bandwidth. mode is sent with it to the server.
        /// </summary>
        double center = 2.0125E9;
        double span = 3.975E9;
        double RBW = 100E3;
        string mode = "rx";
        /// <summary>
        /// Scratch reply buffer shared by the command helpers.
        /// </summary>
        string pom1="";
        float[] spectrogram = null;
        float frekvencefinal = 0;
        /// <summary>
        /// Calibration result shared between TestRFCalibrate and TestWriteRFcalibration. -1 means
        /// no value was stored.
        /// </summary>
        int calibrationfinal = -1;
        float amplitudefinal = -200;

        void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            string zprava;
            // Unchecked before the sweep, so the step does not repeat whatever its result.
            node.Checked = false;

            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                //funkce odesila na server spektrogram a vobdrzi jealse vyhondoni
                Writelog("Odesílání spektrogramu...");
                // The points are sent as newline-separated text together with the sweep settings.
                // The server's verdict counts as a pass if its reply contains "OK".
                zprava = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join<float>("\n", spectrogram), center, span, RBW, mode);
                if (zprava.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + zprava);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", zprava);
                    node.BackColor = System.Drawing.Color.LightGreen;                    
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + zprava);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", zprava);
                    ShowError("Vyhodnocení spektrogramu "+zprava);
                    node.BackColor = System.Drawing.Color.Red;
                }
            }
            else
            {
                Writelog("Vytvoření spektrogramu - ERROR");
                Writeprotocol("SPE", "Vytvoření spektrogramu", "ERROR");
                ShowError("Vytvoření spektrogramu - ERROR");
                node.BackColor = System.Drawing.Color.Red;
            }
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Standard designer disposal of the component container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The node order added here is the order Test indexes: Nodes[0] is the
        /// bootloader upload through Nodes[9] the label, while Nodes[10] is not read by Test.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Firmware upload ST bootloader");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Firmware upload ST test");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("TestRFCalibrate");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("TestWriteRFcalibration");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("TestRFChannelUsage");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Create spectrum");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Test DALI");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Set RF address");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Firmware upload ST - Final");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Create label");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormW1_WDALI01));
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
            this.TbLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(367, 213);
            this.TbLog.TabIndex = 3;
            this.TbLog.Click += new System.EventHandler(this.TbLog_Click);
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Name = "Node0";
            treeNode1.Text = "Firmware upload ST bootloader";
            treeNode2.Name = "Node0";
            treeNode2.Text = "Firmware upload ST test";
            treeNode3.Name = "Node0";
            treeNode3.Text = "TestRFCalibrate";
            treeNode4.Name = "Node1";
            treeNode4.Text = "TestWriteRFcalibration";
            treeNode5.Name = "Node2";
            treeNode5.Text = "TestRFChannelUsage";
            treeNode6.Name = "Node0";
            treeNode6.Text = "Create spectrum";
            treeNode7.Name = "Node0";
            treeNode7.Text = "Test DALI";
            treeNode8.Name = "Node0";
            treeNode8.Text = "Set RF address";
            treeNode9.Name = "Node2";
            treeNode9.Text = "Firmware upload ST - Final";
            treeNode10.Checked = true;
            treeNode10.Name = "Node2";
            treeNode10.Text = "Create label";
            treeNode11.Checked = true;
            treeNode11.Name = "Node2";
            treeNode11.Text = "Save protocol";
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
            this.TbProtokol.Size = new System.Drawing.Size(413, 213);
            this.TbProtokol.TabIndex = 0;
            this.TbProtokol.Click += new System.EventHandler(this.TbProtokol_Click);
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer4.Location = new System.Drawing.Point(0, 0);
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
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
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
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
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 213);
            this.splitContainer6.SplitterDistance = 367;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormW1_WDALI01
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormW1_WDALI01";
            this.Text = "W1_WDALI01";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_Closed);
            this.Load += new System.EventHandler(this.Form_Load);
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

        /// <summary>
        /// Log and protocol boxes, the step tree, the split panes and the large OK/ERROR result
        /// button used throughout the test flow.
        /// </summary>
        private System.Windows.Forms.TextBox TbLog;
        private System.Windows.Forms.TextBox TbProtokol;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.SplitContainer splitContainer6;
        private System.Windows.Forms.Button BtInfo;

        #endregion

    }

}
