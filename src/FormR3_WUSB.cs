/*
 * Runs a production test station for one board type, one board per pass of a loop. Start reads a
 * board serial number from a scan dialog. Test then runs the steps whose tree nodes are checked,
 * in the fixed node order: firmware uploads, a serial ID command, RF calibration and emission
 * checks against a spectrum analyser, RF address assignment, final firmware and server
 * registration with a label. All results go to TbLog as timestamped lines and to TbProtokol as
 * fixed-width protocol lines, and EndTest sends both to the server. Steps share state through
 * fields: the error flag, calibrationfinal, FWID/FWNAME, RFaddress, and FormStart's static fields,
 * which carry dialog answers and the firmware table.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using sadev;
using Modbus_Poll_CS;
using WinSCP;
using System.Reflection;
using System.Threading;
using System.Diagnostics;


namespace AutoTester3
{
	public class FormR3_WUSB : System.Windows.Forms.Form
	{
		private FindSettings findsetting = new FindSettings();
		private SendEmail email = new SendEmail();
		private FindPicture findpic = new FindPicture();
		private SendDataToServer SERVER = new SendDataToServer();
		/// <summary>
		/// Serial port used for all text commands to the board (the function_UCA helpers) and read
		/// directly by Test. The constructor opens it, and Form_Closed closes it.
		/// </summary>
		private SerialPort STLinkport = new SerialPort();
		private Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
		private SAdev spektrak = new SAdev();
		private ushort[] values = new ushort[1];
		private string RDP = "";
		/// <summary>
		/// Spectrum buffer for CreateSpectrogram; saGetMax5ChBW also fills it. With these defaults
		/// the sweep runs from 2012.5 MHz − 3975/2 MHz = 25 MHz up to 2012.5 + 1987.5 = 4000 MHz at
		/// 100 kHz resolution.
		/// </summary>
		private float[] spectrogram = null;
		private double center = 2012500000;
		private double span = 3975000000;
		private double RBW = 100000;
		private string mode = "rx";

		/// <summary>
		/// Test clears this per board and ShowError sets it. Once it is true, ShowError does
		/// nothing, so only the first failure shows its dialog. EndTest reads it to choose OK or
		/// ERROR.
		/// </summary>
		private bool error = false;
		private string DPSmainserialnumber = "";
		private string DPSname = "";
		private string DPSID = "";
		private string addressID = "";
		/// <summary>
		/// FWNAME and FWID collect, per board, a comma-terminated list of every firmware that
		/// UploadChip managed to upload. Start clears them, and CreateLabel reports them.
		/// </summary>
		private string FWNAME = "";
		private string FWID = "";
		/// <summary>
		/// Hex digits of the assigned RF address without a "0x" prefix. SETRFAddress sets it and
		/// the label prints it.
		/// </summary>
		private string RFaddress = "";
		private string[] datafromserver;
		private string[] rozdelenaradka;
		/// <summary>
		/// Holds the last raw reply in the register, calibration and serial-number read helpers.
		/// Several test methods declare a local pom1 that hides this field.
		/// </summary>
		private string pom1 = "";
		/// <summary>
		/// Best point found by TestRFCalibrate. The starting values −1 and −200 show when no point
		/// was found. TestWriteRFcalibration writes calibrationfinal, and only TestRFCalibrate
		/// resets it.
		/// </summary>
		private float frekvencefinal = 0;
		private int calibrationfinal = -1;
		private float amplitudefinal = -200;

		private TextBox TbLog;
		private TextBox TbProtokol;
		private TreeView treeView1;
		private SplitContainer splitContainer4;
		private SplitContainer splitContainer5;
		private SplitContainer splitContainer6;
		private Button BtInfo;

		/// <summary>
		/// The Modbus master and the board port are opened here, before Load runs Start, so every
		/// test step finds them ready. Both come from FindSettings values and are closed in
		/// Form_Closed.
		/// </summary>
		public FormR3_WUSB()
		{
			InitializeComponent();
			MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
			OpenCommunicationwithmodule();
		}

		/// <summary>
		/// Loops once per board until the operator closes the form. After Test,
		/// FormStart.returnvalue holds the choice from EndTest's last dialog: 1 tests the next
		/// board, 2 and 3 close the form, and 4 leaves the loop with the form open.
		/// </summary>
		private void Start()
		{
			// Counts empty scans. Scans 1 and 2 retry, and the third empty scan closes the form: i
			// goes 0→1, then 1→2, then i==2 closes.
			int i = 0;
			while (true)
			{
				BtInfo.Visible = false;
				FWID = "";
				FWNAME = "";
				SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
				// Re-checks and greys every node so each board runs the full sequence. ShowError
				// later unchecks them all.
				foreach (TreeNode node in treeView1.Nodes)
				{
					node.Checked = true;
					node.BackColor = Color.LightGray;
				}
				treeView1.SelectedNode = null;
				treeView1.Refresh();

				this.Text = FormStart.moduleNAME;
				findpic.FIND("automat", splitContainer5.Panel2, this.Name);

				//Zjistí SN
				FormStart.qrcode = null;
				FormQRCode FormScanQR = new FormQRCode("Načti DPS");
				FormScanQR.ShowDialog();
				DPSmainserialnumber = FormStart.qrcode;
				// Left-pads with zeros for the protocol only, e.g. "1234" → "001234". A null scan
				// logs as "000000". The check below uses the unpadded value.
				Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));
				if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
				{
					if (i < 2)
					{
						i++;
						continue;
					}
					this.Close();
					return;
				}
				else
				{
					// Integer division keeps the thousands, e.g. module ID "2345" → 2345/1000*1000
					// = 2000. Convert.ToInt16 limits the ID to at most 32767.
					int modulegroup = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
					string imagepath = "L:\\WORK-Elektro\\ISO\\VYROBKY\\" + modulegroup.ToString() + "\\PN" + FormStart.moduleID + "\\automat\\02_dip_switch_2_on.jpg";
					FormWhatDoNext FormWhatToDo = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
					FormWhatToDo.ShowDialog();
					// Buttons 1–3 of this dialog all start the test. Only 4 closes the form
					// without testing.
					switch (FormStart.returnvalue)
					{
						case 1:
						case 2:
						case 3:
							Test();
							break;
						case 4:
							FormStart.work = "";
							this.Close();
							break;
					}
				}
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
				break;
			}
		}

		/// <summary>
		/// Each step runs only if its node is still checked. ShowError unchecks every node, so the
		/// first failure skips all later steps, while EndTest still runs. Node indexes 0–8 must
		/// keep the order the designer adds treeNode1–treeNode9.
		/// </summary>
		private void Test()
		{
			SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
			treeView1.SelectedNode = null;
			error = false;
			//Nahrání FW
			//Nahrání procesoru

			if (treeView1.Nodes[0].Checked)
			{
				// FindFWs fills FormStart.FW, DPSname and DPSID, which every UploadChip call and
				// the label use. When node 0 is unchecked, the table from an earlier call is used.
				FindFWs(FormStart.moduleID);
				// The ST-LINK CLI arguments connect over SWD under reset and set the option bytes
				// RDP=0 and IWDG_SW=0. They then mass-erase the chip and program it.
				UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=0 -ME -P", "", treeView1.Nodes[0]);
			}

			if (treeView1.Nodes[1].Checked)
			{
				UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);

				// The operator reseats the board so the test firmware starts. The dialog's answer
				// is ignored. The READY check that follows only logs its result and does not fail
				// the step.
				DialogResult result1 = MessageBox.Show("Povolte víko fixtury a znovu zafixujte.", "Restart", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
				string reply = STLinkport.ReadExisting();
				Writelog("read data: " + reply);
				if (reply.Contains("READY"))
				{
					Writelog("Test aplication READY - OK");
				}
				else
				{
					Writelog("Test aplication READY - ERROR");
				}
			}

			if (treeView1.Nodes[2].Checked)
			{
                // ReadExisting returns only bytes already buffered and does not wait. The reply is
                // logged, and the node turns green whatever it says.
                STLinkport.WriteLine("I W-USB-01");
                string reply = STLinkport.ReadExisting();
                Writelog(reply);

                treeView1.Nodes[2].Checked = false;
                treeView1.Nodes[2].BackColor = Color.LightGreen;
            }

            if (treeView1.Nodes[3].Checked)
            {
				treeView1.SelectedNode = treeView1.Nodes[3];
				Writelog("SA44A init");
				// If the analyser cannot connect, ShowError stops the remaining steps and node 3
				// keeps its grey colour.
				if (!spektrak.Connect())
				{
					ShowError("Not possible configure spectrum analyser!");
				}
				else
				{
					Writelog("Spectrum analyser found: " + spektrak.DevInfo());

					if (!spektrak.SAConfig())
					{
						Writelog("ERROR not possible configure spectrum analyser");
						ShowError("Not possible configure spectrum analyser!");
					}
					else if (!TestRFCalibrate(treeView1.Nodes[3]))
					{
						treeView1.Nodes[3].Checked = false;
						treeView1.Nodes[3].BackColor = Color.Red;
						ShowError("TestWriteRFcalibration - ERROR");
					}
					else
					{
                        treeView1.Nodes[3].Checked = false;
                        treeView1.Nodes[3].BackColor = Color.LightGreen;
                    }
                }
            }

            if (treeView1.Nodes[4].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[4];
                // Writes calibrationfinal, so it depends on node 3 having run earlier for the same
                // board.
                if (TestWriteRFcalibration(treeView1.Nodes[4]))
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.Red;
                    ShowError("TestWriteRFcalibration - ERROR");
                }
            }

            if (treeView1.Nodes[5].Checked)
            {
                // On false the method has already called ShowError and turned the node red. This
                // branch then turns it grey.
                if (TestRFChannelUsage(treeView1.Nodes[5]))
                {
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.LightGray;
                }
            }

            if (treeView1.Nodes[6].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                if (SETRFAddress(treeView1.Nodes[6]))
                {
                    treeView1.Nodes[6].Checked = false;
                    treeView1.Nodes[6].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[6].Checked = false;
                    treeView1.Nodes[6].BackColor = Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
			}

			if (treeView1.Nodes[7].Checked)
            {
				// Programs at 0x08000000, sets the brown-out level and read-out protection level
				// 1, then resets the chip.
				UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=1 -Rst", treeView1.Nodes[7]);
			}

			if (treeView1.Nodes[8].Checked)
			{
				// Only reached when no step failed, because ShowError unchecks node 8.
				CreateLabel(FormStart.moduleID, treeView1.Nodes[8]);
				treeView1.Refresh();
				Application.DoEvents();
			}

			EndTest();
			treeView1.Refresh();
			Application.DoEvents();
		}

		/// <summary>
		/// Uploads protocol and log with the error flag, closes the analyser, and shows a large OK
		/// or ERROR banner. On error it also emails the log. Its final dialog sets the
		/// FormStart.returnvalue that Start acts on.
		/// </summary>
		private void EndTest()
		{
			SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
			SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
			spektrak.Close();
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
			FormWhatDoNext Next = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
			Next.ShowDialog();
		}

		/// <summary>
		/// Registers the uploaded firmware list for this board on the server. If the server
		/// confirms, it offers to print a label.
		/// </summary>
		private void CreateLabel(string idvyrobku, TreeNode node)
		{
			//posle data na server
			datafromserver = SERVER.SEND(
				"galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

			// Success requires the first reply line to be exactly "OK;" followed by this board's
			// serial number.
			if (datafromserver[0] == "OK;" + DPSmainserialnumber)
			{
				Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
				DialogResult result1 = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
				if (result1 == System.Windows.Forms.DialogResult.Yes)
				{
					PrintLabelviamng print = new PrintLabelviamng();
					string forwho = "Otestovano na: " + FormStart.kazetaNAME;
					string partnumber = "PN: " + FormStart.moduleID;
					// Removes the firmware folder prefixes so the label shows a shorter path.
					string description = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
					string name = FormStart.uzivatelJmeno;
					string who = DateTime.Now.ToString();
					string serialnumber = DPSmainserialnumber;
					string g0 = DPSmainserialnumber;
					string RFADDR = "0x" + RFaddress;
					string count = "1";
					string printest = FormStart.printerNAME;
					print.Print(forwho, partnumber, description, name, who, serialnumber, g0, RFADDR, count, printest);
					node.BackColor = Color.LightGreen;
				}
				else
				{
					node.BackColor = Color.LightGray;
				}
			}
			else
			{
				MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
			}
			node.Checked = false;
		}

		/// <summary>
		/// Only the first error in a board run shows the dialog, writes the protocol line, unchecks
		/// all nodes and sets error. Later calls return at once.
		/// </summary>
		private void ShowError(string chyba)
		{
			if (!error)
			{
				FormWhatDoNext ShowWarring = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
				ShowWarring.ShowDialog();
				switch (FormStart.returnvalue)
				{
					case 1:
						chyba = chyba.PadRight(130, ' ');
						string Name = "ERROR: ";
						string problem1 = chyba.Substring(0, 60);
						string problem2 = chyba.Substring(60, 70);
						string name = FormStart.uzivatelJmeno;
						string datetime = DateTime.Now.ToString();
						string serialnumber = DPSmainserialnumber;
						string g0 = DPSmainserialnumber;
						string count = "ERROR";
						string group = "1";
						string printest = FormStart.printerNAME;
						PrintLabelviamng print = new PrintLabelviamng();
						print.Print(Name, problem1, problem2, name, datetime, serialnumber, g0, count, group, printest);
						break;
					case 3:
						break;
					case 4:
						// Button 4 opens the defect list. Button 3 prints nothing.
						AT.FormShowDefects ShowDefects = new AT.FormShowDefects();
						ShowDefects.ShowDialog();
						break;
				}
				Writeprotocol("TEST", " ERROR: " + chyba, "");
				foreach (TreeNode node in treeView1.Nodes)
				{
					node.Checked = false;
				}
				error = true;
			}
		}

		/// <summary>
		/// Reads the module's firmware list from the server. The first reply line is blanked and
		/// only non-empty lines count.
		/// </summary>
		private void FindFWs(string moduleid)
		{
			datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			datafromserver[0] = "";
			int x = 0;
			// Rows are counted first so the table has exactly one row per non-empty line.
			FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
			foreach (string line in datafromserver)
			{
				if (line != "")
				{
					// Each line needs at least 7 fields separated by ';'. Column 0 is the board
					// designation matched by UploadChip, column 1 the processor type, column 2 the
					// file path with '/' turned into '\', and column 3 the firmware ID.
					rozdelenaradka = line.Split(new char[] { ';' });
					FormStart.FW[x, 0] = rozdelenaradka[4];
					FormStart.FW[x, 1] = rozdelenaradka[3];
					FormStart.FW[x, 2] = rozdelenaradka[2].Replace("/", "\\");
					FormStart.FW[x, 3] = rozdelenaradka[0];
					//save board name to variable
					DPSname = rozdelenaradka[6];
					DPSID = rozdelenaradka[5];
					x++;
				}
			}
		}

		/// <summary>
		/// Searches calibration values 0–63 for the one that puts the carrier closest to 867.95
		/// MHz. The step passes when the best error is under 2000 Hz. If the carrier-on reply does
		/// not match, porovnani stays at 10000000 and the step fails.
		/// </summary>
		private bool TestRFCalibrate(TreeNode node)
		{
			//nastavi kalibraci
			//najde smaximum na yadane frekvenci
			//porovna

			float frekv = 0, amplit = 0, porovnani, pom;

			porovnani = 10000000;

			//zap nosnou
			string pom1 = function_UCA(UCA_FC.SetRFNosna, "1");
			// The expected reply is the echoed command followed by the board's answer.
			if (pom1 != "N1\r\nN 1\r\n")
			{
				Writelog("Invalid response on Carrier ON, resp: " + pom1);
			}
			else
			{
				int kalibrace;
				int px;
				float ppm, ideal;

				ideal = 867950000;

				// The search starts at 20 and takes at most 32 steps.
				kalibrace = 20;
				calibrationfinal = -1;

				for (px = 0; px < 32; px++)
				{
					Writelog("");
					//find max
					function_UCA(UCA_FC.SetRFCal, kalibrace.ToString());
					// The 400 ms pause lets the carrier settle on the new value before the sweep.
					System.Threading.Thread.Sleep(400);

					int retry;
					// Up to 3 sweeps look for a peak of at least −90 dBm. Without one, porovnani
					// is set to 1000000, which fails the step.
					for (retry = 3; retry > 0; retry--)
					{
						spektrak.saGetMax(ref frekv, ref amplit);

						if (amplit >= -90)
							break;
					}

					if (amplit < -90)
					{
						Writelog("No carrier found");
						porovnani = 1000000;
						break;
					}

					// The absolute error in Hz is named ppm here. The search stops as soon as a
					// step does not improve on the best error, keeping the best point found.
					pom = frekv - ideal;
					ppm = pom;

					if (ppm < 0) ppm = -ppm;

					Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", kalibrace, frekv / 1000000.0f, amplit, pom));

					if (ppm < porovnani)
					{
						porovnani = ppm;
						calibrationfinal = kalibrace;
						frekvencefinal = frekv;
						amplitudefinal = amplit;
					}
					else
					{
						Writelog("Calibration finished");
						break;
					}

					// Step size: above 2 × 1500 Hz of error the value moves by error/1500. For
					// example, 867.962 MHz gives +12000 Hz, 12000/1500 = 8, and the value goes
					// 20→28. Otherwise it moves by one.
					ppm = ppm / 1500f;

					// A carrier above the target raises the calibration value and one below lowers
					// it. Leaving 0–63 aborts with a failing porovnani.
					if (pom > 0)
					{
						if ((ppm) > 2f)
						{
							kalibrace = kalibrace + (int)ppm;
						}
						else
						{
							kalibrace++;
						}
						if (kalibrace > 63)
						{
							porovnani = 100000000;
							Writelog("Calibration not possible, cal > 63");
							break;
						}
					}
					else
					{
						if ((ppm) > 2)
						{
							kalibrace = kalibrace - (int)ppm;
						}
						else
						{
							kalibrace--;
						}
						if (kalibrace < 0)
						{
							porovnani = 10000000;
							Writelog("Calibration not possible, cal < 0");
							break;
						}

					}

				}

				Writelog("Aproximation steps: -----------" + (px + 1).ToString() + "-----------");
				Writelog("Frequency  : " + (frekvencefinal / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Calibration: " + calibrationfinal.ToString());
				Writelog("Level      : " + amplitudefinal.ToString("N1") + "dBm");
			}

			// The carrier is always switched off, even after a failed search. A wrong reply is
			// only logged.
			pom1 = function_UCA(UCA_FC.SetRFNosna, "0");
			string reqresp = "N0\r\nN 0\r\n";
			if (pom1 != reqresp)
			{
				Writelog("ERROR command N0");
			}

			if (porovnani < 2000)
			{
				Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000.0f, amplitudefinal), "OK");
				node.BackColor = Color.LightGreen;
				node.Checked = false;
				return true;
			}
			else
			{
				Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000.0f, amplitudefinal), "ERROR");
				node.BackColor = Color.Red;
				node.Checked = false;
				ShowError("Calibration Error");

				FormWhatDoNext shdefect = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
				shdefect.ShowDialog();

				return false;
			}
		}

		/// <summary>
		/// Sends calibrationfinal to the board. For 20, the reply must be exactly "C20\r\nC
		/// 20\r\n", after Read_UCA trims it.
		/// </summary>
		private bool TestWriteRFcalibration(TreeNode node)
		{
			string kalibrace = calibrationfinal.ToString();

			string pom1 = function_UCA(UCA_FC.WriteRFCal, kalibrace);

			string text1 = "C" + kalibrace + "\r\nC " + kalibrace + "\r\n";
			Writelog("Požadovaná odpověď: " + text1 + ", vyčtená odpoveď: " + pom1);

			if (pom1 != text1)
			{
				Writeprotocol("SET", "Save RF Calibration", "ERROR");
				node.BackColor = Color.Red;
				node.Checked = false;
				ShowError("RF calibration write failed");

				FormWhatDoNext shdefect = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
				shdefect.ShowDialog();

				return false;
			}
			else
			{
				Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal, "OK");
				node.BackColor = Color.LightGreen;
				node.Checked = false;
				return true;
			}
		}

		/// <summary>
		/// With modulation on, checks adjacent channels at 1×, 2× and 5× channel bandwidth, then
		/// transmit emissions above 1 GHz. With receive on, it checks emissions below and above 1
		/// GHz. Each failure returns at once, before the later off commands are sent.
		/// </summary>
		private bool TestRFChannelUsage(TreeNode node)
		{

			float frekv = 0, amplit = 0;
			float maxlo = 0, maxlolevel = 0, maxcenter = 0, maxcenterlevel = 0, maxhi = 0, maxhilevel = 0;

			//set Modulation
			string pom1 = function_UCA(UCA_FC.SetRFModulation, "1");
			if (pom1 != "X1\r\nX 1\r\n")
			{
				Writelog("Invalid response on Modulation ON, resp: " + pom1);
				node.BackColor = Color.Red;
				node.Checked = false;
				ShowError("Invalid response on Modulation ON");
				return false;
			}
			else
			{
				spektrak.SAConfig1chBW();
				spektrak.saGetMax1ChBW(ref maxlo, ref maxlolevel, ref maxcenter, ref maxcenterlevel, ref maxhi, ref maxhilevel);
				Writelog(string.Format("chb 1: "));
				Writelog("Frequency Max Lo      : " + (maxlo / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level Lo              : " + maxlolevel.ToString("N1") + "dBm");
				Writelog("Level Lo Rel          : " + (maxlolevel - maxcenterlevel).ToString("N1") + "dBm");
				Writelog("Frequency Max Center  : " + (maxcenter / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level Center          : " + maxcenterlevel.ToString("N1") + "dBm");
				Writelog("Frequency Max Hi      : " + (maxhi / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level Hi              : " + maxhilevel.ToString("N1") + "dBm");
				Writelog("Level Hi Rel          : " + (maxhilevel - maxcenterlevel).ToString("N1") + "dBm");

				// Both side peaks must be more than 30 dB below the centre peak. For example,
				// centre −20 dBm and side −55 dBm gives −35, which passes here but fails the 36 dB
				// limit of the next two checks.
				if (maxhilevel - maxcenterlevel < -30f && maxlolevel - maxcenterlevel < -30f)
				{
					Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", maxlolevel - maxcenterlevel, maxhilevel - maxcenterlevel), "OK");
				}
				else
				{
					Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", maxlolevel - maxcenterlevel, maxhilevel - maxcenterlevel), "ERROR");
					node.BackColor = Color.Red;
					node.Checked = false;
					ShowError("Channel Usage Error");
					FormWhatDoNext shdefect = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
					shdefect.ShowDialog();
					return false;
				}

				spektrak.SAConfig2chBW();
				spektrak.saGetMax2ChBW(ref maxlo, ref maxlolevel, ref maxcenter, ref maxcenterlevel, ref maxhi, ref maxhilevel);
				Writelog(string.Format("chb 2: "));
				Writelog("Frequency Max Lo      : " + (maxlo / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level Lo              : " + maxlolevel.ToString("N1") + "dBm");
				Writelog("Level Lo Rel          : " + (maxlolevel - maxcenterlevel).ToString("N1") + "dBm");
				Writelog("Frequency Max Center  : " + (maxcenter / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level Center          : " + maxcenterlevel.ToString("N1") + "dBm");
				Writelog("Frequency Max Hi      : " + (maxhi / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level Hi              : " + maxhilevel.ToString("N1") + "dBm");
				Writelog("Level Hi Rel          : " + (maxhilevel - maxcenterlevel).ToString("N1") + "dBm");

				if (maxhilevel - maxcenterlevel < -36f && maxlolevel - maxcenterlevel < -36f)
				{
					Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", maxlolevel - maxcenterlevel, maxhilevel - maxcenterlevel), "OK");
				}
				else
				{
					Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", maxlolevel - maxcenterlevel, maxhilevel - maxcenterlevel), "ERROR");
					node.BackColor = Color.Red;
					node.Checked = false;
					ShowError("Channel Usage Error");
					FormWhatDoNext shdefect = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
					shdefect.ShowDialog();
					return false;
				}

				spektrak.SAConfig5chBW();
				// This sweep also fills the spectrogram field.
				spektrak.saGetMax5ChBW(ref maxlo, ref maxlolevel, ref maxcenter, ref maxcenterlevel, ref maxhi, ref maxhilevel, ref spectrogram);
				Writelog(string.Format("chb 5: "));
				Writelog("Frequency Max Lo      : " + (maxlo / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level Lo              : " + maxlolevel.ToString("N1") + "dBm");
				Writelog("Level Lo Rel          : " + (maxlolevel - maxcenterlevel).ToString("N1") + "dBm");
				Writelog("Frequency Max Center  : " + (maxcenter / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level Center          : " + maxcenterlevel.ToString("N1") + "dBm");
				Writelog("Frequency Max Hi      : " + (maxhi / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level Hi              : " + maxhilevel.ToString("N1") + "dBm");
				Writelog("Level Hi Rel          : " + (maxhilevel - maxcenterlevel).ToString("N1") + "dBm");

				if (maxhilevel - maxcenterlevel < -36f && maxlolevel - maxcenterlevel < -36f)
				{
					Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", maxlolevel - maxcenterlevel, maxhilevel - maxcenterlevel), "OK");
				}
				else
				{
					Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", maxlolevel - maxcenterlevel, maxhilevel - maxcenterlevel), "ERROR");
					node.BackColor = Color.Red;
					node.Checked = false;
					ShowError("Channel Usage Error");
					FormWhatDoNext shdefect = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
					shdefect.ShowDialog();
					return false;
				}

				spektrak.SAConfigEmissionHB();
				spektrak.saGetMaxEmissionHB(ref frekv, ref amplit);
				Writelog(string.Format("emission > 1 GHz: "));
				Writelog("Frequency Max         : " + (frekv / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level                 : " + amplit.ToString("N1") + "dBm");

				// The limits are absolute: transmit above 1 GHz below −30 dBm, receive below 1 GHz
				// below −57 dBm, and receive above 1 GHz below −47 dBm.
				if (amplit < -30)
				{
					Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekv / 1000000.0f, amplit), "OK");
				}
				else
				{
					Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekv / 1000000.0f, amplit), "ERROR");
					node.BackColor = Color.Red;
					node.Checked = false;
					ShowError("Tx Emission Error");
					FormWhatDoNext shdefect = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
					shdefect.ShowDialog();
					return false;
				}
			}

			//set Modulation
			pom1 = function_UCA(UCA_FC.SetRFModulation, "0");
			string reqresp = "X0\r\nX 0\r\n";
			if (pom1 != reqresp)
			{
				Writelog("ERROR command X0");
			}

			//set RX
			pom1 = function_UCA(UCA_FC.SetRFRx, "1");
			if (pom1 != "F1\r\nF 1\r\n")
			{
				Writelog("Invalid response on Rx ON, resp: " + pom1);
				node.BackColor = Color.Red;
				node.Checked = false;
				ShowError("Invalid response on Rx ON");
				return false;
			}
			else
			{
				spektrak.SAConfigEmissionLB();
				spektrak.saGetMaxEmissionLB(ref frekv, ref amplit);
				Writelog(string.Format("emission < 1 GHz: "));
				Writelog("Frequency Max         : " + (frekv / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level                 : " + amplit.ToString("N1") + "dBm");

				if (amplit < -57)
				{
					Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekv / 1000000.0f, amplit), "OK");
				}
				else
				{
					Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekv / 1000000.0f, amplit), "ERROR");
					node.BackColor = Color.Red;
					node.Checked = false;
					ShowError("Rx Emission Error");
					FormWhatDoNext shdefect = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
					shdefect.ShowDialog();
					return false;
				}

				spektrak.SAConfigEmissionHB();
				spektrak.saGetMaxEmissionHB(ref frekv, ref amplit);
				Writelog(string.Format("emission > 1 GHz: "));
				Writelog("Frequency Max         : " + (frekv / 1000000.0f).ToString("N6") + " MHz");
				Writelog("Level                 : " + amplit.ToString("N1") + "dBm");

				if (amplit < -47)
				{
					Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekv / 1000000.0f, amplit), "OK");
				}
				else
				{
					Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekv / 1000000.0f, amplit), "ERROR");
					node.BackColor = Color.Red;
					node.Checked = false;
					ShowError("Rx Emission Error");
					FormWhatDoNext shdefect = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
					shdefect.ShowDialog();
					return false;
				}
			}

			// Empties whatever the board sent during the measurements.
			string results = STLinkport.ReadExisting();

			//set RX
			pom1 = function_UCA(UCA_FC.SetRFRx, "0");
			reqresp = "F0\r\nF 0\r\n";
			if (pom1 != reqresp)
			{
				Writelog("ERROR command F0");
			}
			else
			{
				Writelog("Ukončení měření emisí.");
			}

			node.BackColor = Color.LightGreen;
			node.Checked = false;
			return true;
		}

		/// <summary>
		/// Uploads the first firmware row whose processor column contains a known processor type
		/// and whose designation column contains oznaceninaDPS, e.g. "U1a". Both matches are
		/// substring tests. Before uploading, it asks the server whether the board may be
		/// programmed.
		/// </summary>
		private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
		{
			for (int i = 0; i < FormStart.FW.GetLength(0); i++)
			{
				for (int d = 0; d < FormStart.PROCESORTYPE.GetLength(0); d++)
				{
					if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[d, 0]))
					{
						if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
						{
							//Nahraní procesoru
							string function = FormStart.PROCESORTYPE[d, 1];
							// An empty programming-function name in the processor table stops the
							// upload without calling ShowError.
							if (function == "")
							{
								MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
								return;
							}

							// The server check runs only when a serial number was scanned.
							if (FormStart.qrcode != "" && FormStart.qrcode != null)
							{
								datafromserver =
									SERVER.SEND(
										"galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" +
										FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "")
										.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
								Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
								// Codes 1, 4 and 5 stop the upload. Codes 2 and 3 offer to release
								// the board on the server first and continue only if that
								// succeeds. Any other error code ends the inner loop.
								if (datafromserver[0].Contains("error;1"))
								{
									ShowError(
										datafromserver[0].Replace("error;", "") +
										"\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");

									return;
								}
								if (datafromserver[0].Contains("error;2"))
								{
									DialogResult result1 = MessageBox.Show(
										datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?",
										"Uvolnit desku?", MessageBoxButtons.YesNo);

									if (result1 == System.Windows.Forms.DialogResult.Yes)
									{
										string[] uvolnit =
											SERVER.SEND(
												"galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" +
												FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(
													new string[] { "\r\n", "\n" }, StringSplitOptions.None);
										Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
										if (!uvolnit[0].Contains("OK") || uvolnit[0] == null)
										{
											ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolnit[0]);
											return;
										}
									}
									else { ShowError(datafromserver[0].Replace("error;", "")); return; }
								}
								else if (datafromserver[0].Contains("error;3"))
								{
									DialogResult result1 = MessageBox.Show(
										datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?",
										"Uvolnit desku?", MessageBoxButtons.YesNo);

									if (result1 == System.Windows.Forms.DialogResult.Yes)
									{
										string[] uvolnit =
											SERVER.SEND(
												"galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" +
												FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(
													new string[] { "\r\n", "\n" }, StringSplitOptions.None);
										Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
										if (!uvolnit[0].Contains("OK"))
										{
											ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolnit[0]);
											return;
										}
									}
									else { ShowError(datafromserver[0].Replace("error;", "")); return; }
								}
								else if (datafromserver[0].Contains("error;4"))
								{
									ShowError(
										datafromserver[0].Replace("error;", "") +
										"\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
									return;
								}
								else if (datafromserver[0].Contains("error;5"))
								{
									ShowError(
										datafromserver[0].Replace("error;", "") +
										"\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
									return;
								}
								else if (datafromserver[0].Contains("error;"))
								{
									ShowError(datafromserver[0].Replace("error;", ""));
									break;
								}
								// Calls the public method named in the processor table with
								// designation, preargs and postargs. A return value of 1 counts as
								// uploaded.
								Type thisType = this.GetType();
								MethodInfo theMethod = thisType.GetMethod(function);
								int result = Convert.ToInt16(theMethod.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs }));
								//Check if firmware is uploaded.
								if (result == 1)
								{
									Writeprotocol("FW ", FormStart.FW[i, 2].ToString(), "OK");
									// Adds the firmware ID and path to the per-board lists, each
									// followed by a comma.
									FWID = FWID + FormStart.FW[i, 3] + ",";
									FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
									node.BackColor = Color.LightGreen;
									node.Checked = false;
									return;
								}
								Writeprotocol("FW ", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
								node.BackColor = Color.Red;
								node.Checked = false;
								ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
							}
						}
					}
				}
			}
			// Reached when no upload succeeded; a board not failed yet had no row for the designation
			// and a known processor type, so nothing was uploaded.
			ShowError("Nebyl nalezen FW " + oznaceninaDPS + " pro výrobek " + FormStart.moduleID);
		}

		/// <summary>
		/// Makes up to retrylimit + 1 = 3 attempts: the counter goes 1 and 2 with a retry each, and
		/// 3 ends the loop. Each attempt copies the latest firmware to the temp folder and programs
		/// it through the configured adapter. Exit code 0 returns 1.
		/// </summary>
		public int UploadSILAB(string oznaceniprocesoru)
		{
			int retrylimit = 2;
			int retrycounter = 0;
			SILAB silablab;
			while (true)
			{
				retrycounter++;
				//najde fw
				silablab = new SILAB();
				silablab.FoundFW(oznaceniprocesoru);
				Writelog("lastFW " + silablab.lastfirmware);

				// The copy overwrites an earlier temp file with the same name. The 2 s pause
				// follows the copy.
				File.Copy(silablab.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silablab.lastfirmware), true);
				System.Threading.Thread.Sleep(2000);
				Writelog("Copy - C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silablab.lastfirmware));
				//naprogramuje fw.
				silablab.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silablab.lastfirmware));

				if (silablab.exitcode == 0)
				{
					Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + silablab.exitcode + " - OK");
					Writeprotocol("FW", "Upload processor: " + oznaceniprocesoru, "OK");
					return 1;
				}

				if (retrycounter >= (retrylimit + 1))
				{
					break;
				}
				// Waits 3 s between attempts.
				System.Threading.Thread.Sleep(3000);
			}
			Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silablab.exitcode + " - ERROR!");
			Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");
			//chybova hlaska
			if (silablab.exitcode == 0)
				ShowError("Chyba programování SILAB: No Errors");
			if (silablab.exitcode == 1)
				ShowError("Chyba programování SILAB: File name or path Error");
			if (silablab.exitcode == 2)
				ShowError("Chyba programování SILAB: Com Port Error");
			if (silablab.exitcode == 3)
				ShowError("Chyba programování SILAB: Download Sequence Error");
			if (silablab.exitcode == 4)
				ShowError("Chyba programování SILAB: Reset Sequence Error");
			if (silablab.exitcode == 5)
				ShowError("Chyba programování SILAB: Device Erase Error");
			if (silablab.exitcode == 6)
				ShowError("Chyba programování SILAB: Set Run Mode Error");
			if (silablab.exitcode == 7)
				ShowError("Chyba programování SILAB: Error Closing COM Port");
			if (silablab.exitcode == 8)
				ShowError("Chyba programování SILAB: Invalid command line options");
			if (silablab.exitcode == 9)
				ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)");
			if (silablab.exitcode == 10)
				ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)");
			if (silablab.exitcode == 11)
				ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found");
			if (silablab.exitcode == 12)
				ShowError("Chyba programování SILAB: USB Debug Adapter Error");
			if (silablab.exitcode == 13)
				ShowError("Chyba programování SILAB: ConnectUSB Command Failed");
			if (silablab.exitcode == 14)
				ShowError("Chyba programování SILAB: Connect comand failed");
			if (silablab.exitcode == 15)
				ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect");
			if (silablab.exitcode == 16)
				ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB");
			if (silablab.exitcode == 17)
				ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices");
			if (silablab.exitcode == 18)
				ShowError("Chyba programování SILAB: USB debug adapter out of range");
			if (silablab.exitcode == 19)
				ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number");
			if (silablab.exitcode == 20)
				ShowError("Chyba programování SILAB: Verification error");
			return 0;
		}

		/// <summary>
		/// Makes a single attempt: copies the latest firmware to the temp folder, overwriting any
		/// file with the same name, and programs it with the given CLI arguments. Exit code 0
		/// returns 1, and anything else returns 0.
		/// </summary>
		public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
		{
			//najde fw
			STLINK STlab = new STLINK();
			STlab.FoundFW(oznaceniprocesoru);
			string pathtofw = Path.GetDirectoryName(STlab.lastfirmware);
			File.Copy(STlab.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(STlab.lastfirmware), true);
			Writelog(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(STlab.lastfirmware) + " " + preargs + " " + postargs);
			//naprogramuje fw.
			STlab.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(STlab.lastfirmware), preargs, postargs);
			if (STlab.exitcode == 0)
			{
				Writelog("Processor ST upload OK.");
				return 1;
			}
			Writelog("Processor ST upload ERROR.");
			return 0;
		}

		/// <summary>
		/// The whole board loop runs inside Load. The form's messages are handled only by the modal
		/// dialogs and the DoEvents calls in the logging methods.
		/// </summary>
		private void Form_Load(object sender, EventArgs e)
		{
			Start();
		}

		private void Form_Closed(object sender, FormClosedEventArgs e)
		{
			MODBUSMASTER.Close();
			STLinkport.Close();
		}

		/// <summary>
		/// Resets the protocol text with a header line and the operator name.
		/// </summary>
		private void CreateProtokol()
		{
			TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
			Writeprotocol("USER", FormStart.uzivatelJmeno, "");
		}

		private void OpenPictures(object sender, System.EventArgs e)
		{
			// Opens the clicked picture's file through the shell.
			PictureBox obrazek = sender as PictureBox;
			if (obrazek != null)
			{
				System.Diagnostics.Process.Start(obrazek.ImageLocation);
			}
		}
		
		private void Writelog(string message)
		{
			// Replaces CR and LF with spaces so each entry stays on one line, e.g. "N1\r\nN 1\r\n"
			// logs as "N1  N 1  ".
			message = message.Replace("\r", " ").Replace("\n", " ");
			TbLog.Refresh();
			TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
			Application.DoEvents();
			TbLog.Refresh();
		}

		/// <summary>
		/// Pads "fce: message" with spaces to 60 characters, then appends "|Status|", so the
		/// statuses line up in the Courier New box. For example, "SET: Save RF Calibration" is 24
		/// characters and gets 36 spaces. Longer text gets no padding.
		/// </summary>
		private void Writeprotocol(string fce, string message, string Status)
		{
			TbLog.Refresh();
			string pomzprava = fce + ": " + message;
			int hodnota = 60 - pomzprava.Length;
			string zprava = pomzprava;
			for (int i = 0; i < hodnota; i++)
			{
				zprava = zprava + " ";
			}
			TbProtokol.AppendText(DateTime.Now.ToString() + " " + zprava + "|" + Status + "|\r\n");
			Application.DoEvents();
		}

		private delegate void BarCodeEnd();

		private void TbLog_Click(object sender, EventArgs e)
		{
			// Clicking a text box widens that pane: the log gets 700 pixels, and a protocol click
			// shrinks the log to 100.
			splitContainer6.SplitterDistance = 700;
			this.Refresh();
		}

		private void TbProtokol_Click(object sender, EventArgs e)
		{
			splitContainer6.SplitterDistance = 100;
			this.Refresh();
		}

		/// <summary>
		/// Uses 115200 baud, 8N1, with the port name from settings. If the port is already open, it
		/// is closed and reopened with the same settings and the timeouts are left unchanged.
		/// </summary>
		private void OpenCommunicationwithmodule()
		{
			if (!STLinkport.IsOpen)
			{
				STLinkport.PortName = findsetting.FindValueOf("STLinkport");
				STLinkport.BaudRate = 115200;
				STLinkport.DataBits = 8;
				STLinkport.Parity = Parity.None;
				STLinkport.StopBits = StopBits.One;
				STLinkport.ReadTimeout = 1000;
				STLinkport.WriteTimeout = 1000;
				STLinkport.Open();
			}
			else
			{
				STLinkport.Close();
				STLinkport.PortName = findsetting.FindValueOf("STLinkport");
				STLinkport.BaudRate = 115200;
				STLinkport.DataBits = 8;
				STLinkport.Parity = Parity.None;
				STLinkport.StopBits = StopBits.One;
				STLinkport.Open();
			}
		}

		/// <summary>
		/// Each value selects one board command helper in function_UCA.
		/// </summary>
		private enum UCA_FC :int
		{
			Connect,
			Close,
			ReadRegister,
			WriteRegister,
			ReadRFCal,
			WriteRFCal,
			ReadADCal,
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

		/// <summary>
		/// Maps a command to its helper and passes data through. A value outside the switch returns
		/// "Error command.".
		/// </summary>
		private string function_UCA(UCA_FC funkce, string data = "")
		{
			switch (funkce)
			{
				case UCA_FC.Connect: return spustMaster(data);
				case UCA_FC.Close: return MasterClose();
				case UCA_FC.ReadRegister: return ReadRegister(data);
				case UCA_FC.WriteRegister: return WriteRegister(data);
				case UCA_FC.ReadRFCal: return ReadRFCal();
				case UCA_FC.WriteRFCal: return WriteRFCal(data);
				case UCA_FC.ReadADCal: return ReadADCal();
				case UCA_FC.WriteADCal: return WriteADCal(data);
				case UCA_FC.ReadValue: return ReadValue();
				case UCA_FC.SetRFRx: return SetRFRx(data);
				case UCA_FC.SetRFNosna: return SetNosna(data);
				case UCA_FC.SetRFCal: return SetRFCal(data);
				case UCA_FC.SetECHO: return SetECHO(data);
				case UCA_FC.ReadSN: return ReadSN();
				case UCA_FC.WriteSN: return WriteSN(data);
				case UCA_FC.SetLCD: return SetLCD();
				case UCA_FC.ClearLCD: return ClearLCD();
				case UCA_FC.Reset: return Reset();
				case UCA_FC.Read: return Read_UCA();
				case UCA_FC.LowEnergy: return Write_UCA("P1");
				case UCA_FC.SetRFModulation: return SetModulation(data);
				default: return "Error command.";
			}
		}

		/// <summary>
		/// The register, calibration-read, value and serial-number reads drop the first 2
		/// characters of the reply. Replies shorter than that are returned whole.
		/// </summary>
		private string ReadRegister(string data)
		{
			Read_UCA_buffer();
			Write_UCA("R " + data);
			pom1 = Read_UCA();
			if (pom1.Length < 2)
				return pom1;
			else
				return pom1.Substring(2);
		}

		private string WriteRegister(string data)
		{
			Read_UCA_buffer();
			Write_UCA("W " + data);
			pom1 = Read_UCA();
			if (pom1.Length < 2)
				return pom1;
			else
				return pom1.Substring(2);
		}

		private string ReadRFCal()
		{
			Read_UCA_buffer();
			Write_UCA("C");
			pom1 = Read_UCA();
			if (pom1.Length < 2)
				return pom1;
			else
				return pom1.Substring(2);
		}

		/// <summary>
		/// Waits 1 s before reading, longer than the other commands, because TestWriteRFcalibration
		/// compares the whole reply.
		/// </summary>
		private string WriteRFCal(string data)
		{
			Read_UCA_buffer();
			Write_UCA("C" + data);
			Thread.Sleep(1000);
			return Read_UCA();
		}

		private string ReadADCal()
		{
			Read_UCA_buffer();
			Write_UCA("M");
			Thread.Sleep(50);
			pom1 = Read_UCA();
			return pom1;
		}

		private string WriteADCal(string data)
		{
			Read_UCA_buffer();
			Write_UCA("M" + data);
			Thread.Sleep(100);
			return Read_UCA();
		}

		private string ReadValue()
		{
			Read_UCA_buffer();
			Write_UCA("A");
			Thread.Sleep(1500);
			pom1 = Read_UCA();
			if (pom1.Length < 2)
				return pom1;
			else
				return pom1.Substring(2);
		}

		/// <summary>
		/// Only "1" or "0" is accepted. Any other input sends nothing and returns "error input
		/// value". SetNosna, SetModulation and SetECHO follow the same rule.
		/// </summary>
		private string SetRFRx(string data)
		{
			Read_UCA_buffer();
			if (data == "1")
			{
				Write_UCA("F1");
			}
			else if (data == "0")
			{
				Write_UCA("F0");
			}
			else
			{
				return "error input value";
			}
			Thread.Sleep(500);
			return Read_UCA();
		}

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
			else
			{
				return "error input value";
			}
			Thread.Sleep(100);
			return Read_UCA();
		}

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
			else
			{
				return "error input value";
			}
			Thread.Sleep(100);
			return Read_UCA();
		}

		private string SetRFCal(string data)
		{
			Read_UCA_buffer();
			Write_UCA("O" + data);
			Thread.Sleep(100);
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
			else
			{
				return "error input value";
			}
			Thread.Sleep(200);
			return Read_UCA();
		}

		private string ReadSN()
		{
			Read_UCA_buffer();
			Write_UCA("S");
			Thread.Sleep(200);
			pom1 = Read_UCA();
			if (pom1.Length < 2)
				return pom1;
			else
				return pom1.Substring(2);
		}

		private string WriteSN(string data)
		{
			Read_UCA_buffer();
			Write_UCA("S" + data);
			Thread.Sleep(200);
			return Read_UCA();
		}

		/// <summary>
		/// Reset, SetLCD and ClearLCD do not read a reply. They return fixed text.
		/// </summary>
		private string Reset()
		{
			Read_UCA_buffer();
			Write_UCA("B 1");
			return "Reset sended.";
		}

		private string SetLCD()
		{
			Read_UCA_buffer();
			Write_UCA("L 1");
			return "1";
		}

		private string ClearLCD()
		{
			Read_UCA_buffer();
			Write_UCA("L 0");
			return "0";
		}

		/// <summary>
		/// Empties stale bytes before a command so the next read holds only that command's reply.
		/// Non-empty leftovers are logged.
		/// </summary>
		private string Read_UCA_buffer()
		{
			string text = Read_UCA();
			if (text != "")
			{
				Writelog("Read buffer text: \"" + text + "\"");
			}
			else
			{
				text = "";
			}
			return text;
		}

		/// <summary>
		/// Appends CRLF to the command. A closed port returns "" without sending anything.
		/// </summary>
		private string Write_UCA(string data)
		{
			if (STLinkport.IsOpen == false)
			{
				return "";
			}
			STLinkport.Write(data + "\r\n");
			Writelog("Write: \"" + data + "\"");
			this.Refresh();
			return (data);
		}

		/// <summary>
		/// Reads without waiting and cuts at the first " \r\n". For example, "N1\r\nN 1 \r\nx"
		/// becomes "N1\r\nN 1". A closed port returns "".
		/// </summary>
		private string Read_UCA()
		{
			if (STLinkport.IsOpen == false)
			{
				return "";
			}
			string data = STLinkport.ReadExisting();
			Writelog("Read: \"" + data + "\"");

			int ukonceni = data.IndexOf(" \r\n");
			if (ukonceni > -1) data = data.Substring(0, ukonceni);

			return (data);
		}

		/// <summary>
		/// Opens the port named by com at 115200 8N1 with a 30000-byte write buffer. It clears both
		/// buffers and sets a 10 s read timeout, then returns "1", or "0" if opening throws. An
		/// already open port is closed and reopened without changing its settings.
		/// </summary>
		private string spustMaster(string com)
		{
			if (STLinkport.IsOpen == false)
			{
				try
				{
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
					STLinkport.ReadTimeout = 10000;
					STLinkport.ReadExisting();
					return "1";
				}
				catch
				{
					Writelog("Nepodarilo se spustit com pro mastra");
					return "0";
				}
			}
			else
			{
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

		/// <summary>
		/// Gets an RF address for this board from the server and writes it to the board with the
		/// serial-number command. It then pairs the address with the board serial number on the
		/// server. Returns true only when both server replies and the board's echo succeed.
		/// </summary>
		private bool SETRFAddress(TreeNode node)
		{
			datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			{
				rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
				if (rozdelenaradka[0].Contains("OK"))
				{
					// Keeps the hex digits for the label. The decimal form below is what the board
					// receives, e.g. "0x1A2B" → 6699.
					RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");

					string RFaddressZapis = Convert.ToString((Convert.ToUInt32(rozdelenaradka[1], 16)), 10);

					Writelog("Get RFaddres : " + RFaddress);

					STLinkport.DiscardInBuffer();
					STLinkport.DiscardOutBuffer();

					string pom1 = function_UCA(UCA_FC.WriteSN, RFaddressZapis);
					string text1 = "S" + RFaddressZapis;
					Writelog("Požadovaná odpověď: " + text1);
					Writelog("Vyčtená odpoveď   : " + pom1);
					// The reply must contain "S" plus the decimal value sent, e.g. "S6699".
					if (pom1.Contains(text1))
					{
						//send RF adress and sn				
						datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
						{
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
					}
					else
					{
						Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Nepodařilo se zapsat seriove cislo.");
						FormWhatDoNext shdefect = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
						shdefect.ShowDialog();
						return false;
					}
				}
				else
				{
					Writelog("RFaddres not generated.");
                    return false;
				}	
			}
		}

		/// <summary>
		/// Sweeps the configured range and sends the newline-joined levels to the server for
		/// evaluation. A reply containing "OK" passes. The node is unchecked first so the step runs
		/// only once.
		/// </summary>
		private void CreateSpectrogram(TreeNode node)
		{
			Writelog("Vytváření spektrogramu...");
			node.Checked = false;
			if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
			{
				Writelog("Vytvoření spektrogramu - OK");
				Writelog("Odesílání spektrogramu...");

				string receive = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), center, span, RBW, mode);

				if (receive.Contains("OK"))
				{
					Writelog("Vyhodnocení spektrogramu " + receive);
					Writeprotocol("SPE", "Vyhodnocení spektrogramu", receive);
					node.BackColor = Color.LightGreen;
				}
				else
				{
					Writelog("Vyhodnocení spektrogramu " + receive);
					Writeprotocol("SPE", "Vyhodnocení spektrogramu", receive);
					ShowError("Vyhodnocení spektrogramu " + receive);
					node.BackColor = Color.Red;
				}
			}
			else
			{
				Writelog("Vytvoření spektrogramu - ERROR");
				Writeprotocol("SPE", "Vytvoření spektrogramu", "ERROR");
				ShowError("Vytvoření spektrogramu - ERROR");
				node.BackColor = Color.Red;
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only designer components are released here. The serial ports are closed in
			// Form_Closed.
			if (disposing && components != null)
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
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Firmware upload bootloader");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Firmware upload Test FW");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Set ID");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Test RF calibration");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Test RF calibration write");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("TestRFChannelUsage");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Set RF Address");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Firmware upload Final FW");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Create label");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormR3_WUSB));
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
            treeNode1.Text = "Firmware upload bootloader";
            treeNode2.Name = "Node0";
            treeNode2.Text = "Firmware upload Test FW";
            treeNode3.Name = "Node5";
            treeNode3.Text = "Set ID";
            treeNode4.Name = "Node7";
            treeNode4.Text = "Test RF calibration";
            treeNode5.Name = "Node6";
            treeNode5.Text = "Test RF calibration write";
            treeNode6.Name = "Node0";
            treeNode6.Text = "TestRFChannelUsage";
            treeNode7.Name = "Node0";
            treeNode7.Text = "Set RF Address";
            treeNode8.Name = "Node3";
            treeNode8.Text = "Firmware upload Final FW";
            treeNode9.Checked = true;
            treeNode9.Name = "Node2";
            treeNode9.Text = "Create label";
            treeNode10.Checked = true;
            treeNode10.Name = "Node2";
            treeNode10.Text = "Save protocol";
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
            treeNode10});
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
            this.splitContainer6.SplitterDistance = 367;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormR3_WUSB
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormR3_WUSB";
            this.Text = "WUSB";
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
		#endregion
	}
}
