using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;

namespace AutoTester3
{
	public partial class FormC4_MARKMX : Form 
	{
		SendEmail email = new SendEmail();
		FindPicture findpic = new FindPicture();
		FindSettings findsetting = new FindSettings();
		SendDataToServer SERVER = new SendDataToServer();
		/// <summary>
		/// LAN SCPI session to the supply. StartTestRigol reconnects it on every pass. CH1 feeds
		/// the board and is measured for power, and CH2 serves as the signal source in the 10 V and
		/// 20 mA calibrations.
		/// </summary>
		scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
		/// <summary>
		/// Two serial Modbus ports, opened in the constructor and closed in Form_Closed. The unit
		/// number passed with each call (1, 2 or 3) picks the device on that port.
		/// </summary>
		Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
		Modbus_Poll_CS.modbus MODBUSSLAVE = new Modbus_Poll_CS.modbus();
		/// <summary>
		/// Single-register read buffer shared by every ReadFunction call. Each read overwrites
		/// values[0], so a reading must be used before the next read, and the polling loops in
		/// Start and EndTest also leave their last reading here.
		/// </summary>
		ushort[] values = new ushort[1];
		/// <summary>
		/// Set by ShowError on the first failure of a run and cleared at the start of Test and on a
		/// DO–DI retry. While it is true, ShowError does nothing. EndTest, CreateLabel and the
		/// uploaded results read it.
		/// </summary>
		bool error;
		double finalpower;
		double maxpower;
		/// <summary>
		/// Tolerance in raw counts for each AO reading in TestAO. The readings are shown divided by
		/// 1000 as volts, so 150 counts is ±0.150 V.
		/// </summary>
		int AO_mistake = 150;
		/// <summary>
		/// Serial code of the board under test, set in Start and used in every server call,
		/// protocol upload and label for that board.
		/// </summary>
		string DPSmainserialnumber;
		/// <summary>
		/// DPSname and DPSID are filled by FindFWs from the last firmware row. DPSID goes into the
		/// programmability check in UploadChip, and DPSname onto the label.
		/// </summary>
		string DPSname;
		string DPSID;
		/// <summary>
		/// Set by SetAddress ("0" and "default" when the server has no address) and read by
		/// CreateLabel. They keep the previous board's values if SetAddress does not run.
		/// </summary>
		string ADDRESSid;
		string ADDRESSvalue;
		/// <summary>
		/// Comma-terminated lists appended by UploadChip after each successful upload and cleared
		/// at the start of every pass in Start.
		/// </summary>
		string FWNAME;
		string FWID;
		/// <summary>
		/// Path set by FindTestFWs. It is empty when the server reply contains "error".
		/// </summary>
		string TESTFW;
		/// <summary>
		/// Reply lines of the last SERVER.SEND. Every server call overwrites it, including those
		/// inside UploadChip and FindFWs, so a caller cannot expect it to survive another call.
		/// </summary>
		string[] datafromserver;
		/// <summary>
		/// ';'-separated fields of one reply line, shared and overwritten the same way as
		/// datafromserver.
		/// </summary>
		string[] rozdelenaradka;
		
		
		
		public FormC4_MARKMX()
		{
			InitializeComponent();
			
			// Opens both ports with port names and baud rates read from settings, 8 data bits, no
			// parity and one stop bit. A non-numeric baud rate makes Convert.ToInt32 throw before
			// the form is ready.
			MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")) , 8, Parity.None, StopBits.One);
			MODBUSSLAVE.Open(findsetting.FindValueOf("SlaveCOM"), Convert.ToInt32(findsetting.FindValueOf("SlaveBaudrate")) , 8,  Parity.None,  StopBits.One);
		}
		
		
		
		#region Start() fce //hlavni fce testu
		/// <summary>
		/// Operator loop entered from Form_Load. Each pass resets the tree and the supply, asks for
		/// the board's serial code and, if the code is valid, waits for the board and runs Test; it
		/// then asks how to continue. It returns only through the dialog answers at the end, and
		/// closes the form for answers 2 and 3.
		/// </summary>
		void Start ()
		{
			this.Text = FormStart.moduleNAME;
			findpic.FIND("automat",this.splitContainer5.Panel2,this.Name);
			// Loop flag. Only dialog answer 1 keeps it true; answers 2 and 3 leave by returning.
			System.Boolean knihovna=true;
			while (knihovna==true)
			{
				// Per-pass reset. The info button is hidden and the firmware lists cleared, so
				// FWID and FWNAME only hold uploads for the board now being tested.
				BtInfo.Visible = false;
				FWID = "";
				FWNAME = "";
				SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
				// Re-checks and greys every step so each board starts with the full sequence, even
				// after ShowError unchecked everything for the previous board.
				foreach ( TreeNode n in this.treeView1.Nodes)
				{
					n.Checked = true;
					n.BackColor = Color.LightGray;
				}
				treeView1.SelectedNode = null;
				treeView1.Refresh();
				Thread.Sleep(500);
				KillProcess pdf = new KillProcess ("qbp");
				// Reconnects the supply and switches CH1 on at 24 V before the fixture outputs are
				// cleared below.
				StartTestRigol();
				// Writing 0 to registers 24 and 25 of unit 3 clears every relay and selection bit
				// left by the previous board, so each test starts from the same fixture state.
				MODBUSMASTER.WriteFunction(3,24,0,TbLog);
				MODBUSMASTER.WriteFunction(3,25,0,TbLog);
				
				
				// Clearing qrcode first means a dialog closed without a scan leaves null, which
				// the check below rejects instead of reusing the previous board's code.
				FormStart.qrcode = null;
				using (FormQRCode dialog = new FormQRCode("Načti desku"))
				{
					dialog.ShowDialog();
				}
				DPSmainserialnumber = FormStart.qrcode;
				// Rejects a missing, all-zero or non-digit code. The null test comes before All,
				// so a null code never reaches the character check. For example, "012345" is
				// accepted and "12A45" rejected; a rejected code skips the test and goes straight
				// to the continue dialog.
				if (DPSmainserialnumber=="" || DPSmainserialnumber==null || DPSmainserialnumber=="000000" || !DPSmainserialnumber.All(Char.IsDigit))  
				{ 
					Writelog("Chybně načtena základní deska: "+DPSmainserialnumber);
				}
				else
				{
					// PadLeft only changes the protocol text. For example, "4711" is printed as
					// "004711", while DPSmainserialnumber keeps its scanned length.
					Writeprotocol("AUT","Set mainboard serial code: "+DPSmainserialnumber.PadLeft(6,'0'),"OK");
					Writelog("Načtena základní deska: "+DPSmainserialnumber);
					// Same product-parameter query as FindTestFWs, but here the reply only chooses
					// which instruction and picture to show. Replace collapses doubled backslashes
					// in the returned text.
					datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id="+FormStart.moduleID+"&id_param=69","").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
					string fixture = datafromserver[0].Replace("\\\\","\\");
					FormWhatDoNext whatToDo;
					// A reply without "error" selects the instruction that also asks for the
					// jumper and shows a picture.
					if (!fixture.Contains("error"))
					{
						whatToDo = new FormWhatDoNext("Osaďte JUMPER, POJISTKU a vložte DPS.","","","","",Color.LightGray,Color.LightGray,Color.LightGray,Color.Salmon, Color.Yellow,"\\automat\\01_vefixture.jpg");
						// Show is non-modal, so the polling loops below keep running while the
						// instruction stays on screen. whatToDo is closed once the board is
						// detected.
						whatToDo.Show();
					}
					
					else
					{
						whatToDo = new FormWhatDoNext("Osaďte POJISTKU a vložte DPS.","","","","",Color.LightGray,Color.LightGray,Color.LightGray,Color.Salmon ,Color.Yellow,"");
						whatToDo.Show();
					}
						
					
					// First waits until a read of register 37 on unit 3 succeeds. Each pass pumps
					// messages and sleeps 500 ms, with no timeout, so the station waits as long as
					// the reads fail.
					while (MODBUSMASTER.readerror==true)
					{
						MODBUSMASTER.ReadFunction(3,37,TbLog, ref values);
						Application.DoEvents();
						System.Threading.Thread.Sleep(500);
					}
					// Then waits for bit 15 (0x8000) of that register. EndTest later waits for the
					// same bit to clear after asking for the board to be removed.
					while ((values[0] & 0b1000000000000000)==0)
					{
						MODBUSMASTER.ReadFunction(3,37,TbLog, ref values);
						Application.DoEvents();
						System.Threading.Thread.Sleep(500);
					}
					whatToDo.Close();
					
					Test();
				}
				// Reached on every pass, including when the serial code was rejected, so answer 1
				// lets the operator scan again.
				using (FormWhatDoNext dialog = new FormWhatDoNext("Jak chcete pokračovat?","Naprogramovat další","","Zavřít okno","Nezavírat",Color.LightGray,Color.LightGray,Color.LightGray,Color.LightGray,Color.LightGray, ""))
				{
					dialog.ShowDialog();
				}
				// returnvalue is set by FormWhatDoNext. 1 repeats for a new board; 2 sets work to
				// "mechanical" and closes; 3 clears work and closes; 4 clears work and stops
				// looping with the form left open; any other value also stops looping.
				switch (FormStart.returnvalue)
				{
					case 1: 
						knihovna = true;
						break;
					case 2:
						FormStart.work="mechanical";
						this.Close();
						return;
					case 3:
						FormStart.work="";
						this.Close();
						return;
					case 4: 
						FormStart.work="";
						knihovna = false;
						break;
					default:
						knihovna = false;
						break;
				}
			}
			
		}
		#endregion
		#region Test hlavni testovaci procedura
		/// <summary>
		/// Runs the checked steps in tree order. Each step reads Nodes[i].Checked at the moment it
		/// is reached, so a ShowError call that unchecks all nodes skips every later step, and
		/// TestDIDO can re-check steps 13–17. The indexes are fixed to the node order built in
		/// InitializeComponent, so reordering the tree changes which routine each entry runs.
		/// </summary>
		void Test ()
		{
			SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
			treeView1.SelectedNode = null;
			// Clears the failure flag for this board so ShowError acts again on the first failure.
			error = false;
			
			//MIN POWER TEST
			if (this.treeView1.Nodes[0].Checked == true)
			{
				MinPowerTest(treeView1.Nodes[0]);
				treeView1.Refresh();
				// FindFWs fills FormStart.FW, DPSname and DPSID, which UploadChip and CreateLabel
				// read. It runs only when the min power step is checked.
				FindFWs(FormStart.moduleID);
			}
			
			
			//UPLOAD FW SILAB
			if (this.treeView1.Nodes[1].Checked == true | this.treeView1.Nodes[2].Checked == true )
			{
			}
			//IC31
			if (this.treeView1.Nodes[1].Checked == true )
			{
				// Bit 8 of register 25 on unit 3 is set for the IC31 upload and cleared
				// afterwards. IC32 uses bit 9, the U7a/U7b uploads bit 10 and U27 bit 11. Each set
				// has a matching clear after the upload so the bit is not left on for the
				// following steps.
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000000100000000, 0b0000000100000000 ,TbLog);
				Writelog("SILAB usb debug adapter connected to SILAB IO (R) ...");
				// UploadChip unchecks and colours the node whether the upload passes or fails. If
				// no FW row matches "IC31", nothing is uploaded and the node stays checked and
				// grey.
				UploadChip("IC31",this.treeView1.Nodes[1]);
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000000100000000, 0b0000000000000000 ,TbLog);
				Writelog("SILAB usb debug adapter disconnected to SILAB IO (R)...");
				treeView1.Refresh();
				Application.DoEvents();
			}
			//IC32
			if (this.treeView1.Nodes[2].Checked == true )
			{
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000001000000000, 0b0000001000000000 ,TbLog);
				Writelog("SILAB usb debug adapter connected to SILAB IO (UNI) ...");
				UploadChip("IC32",this.treeView1.Nodes[2]);
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000001000000000, 0b0000000000000000 ,TbLog);
				Writelog("SILAB usb debug adapter disconnected to SILAB IO (UNI)...");
				treeView1.Refresh();
				Application.DoEvents();
			}
			
			//UPLOAD TEST FW STLINK1 U7.15
			if (this.treeView1.Nodes[3].Checked == true)
			{
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000010000000000, 0b0000010000000000 ,TbLog);
				Writelog("ST connected...");
				// UploadChip looks for the FW row whose designator field contains "U7a"; the test
				// firmware itself comes from FindTestFWs below.
				UploadChip("U7a",this.treeView1.Nodes[3]);
				//najdi testovaci fw
				if (FindTestFWs()) 
				{
					// With a test firmware path, that file is flashed as well. Node 14 stays
					// checked, so U7b is flashed later, after the AO test.
					UploadSTlinkTestFW(TESTFW);
				}
				else
				{
					//vypni io cip
					UploadChip("U7b",this.treeView1.Nodes[14]); //spodat odpojeni iocipu U7.6
					//vypni test
					treeView1.Nodes[14].Checked = false;
					//puttdevice do rezimu rs485
					MODBUSMASTER.MaskWriteFunction(3,24,0b0010000000000000, 0b0010000000000000 ,TbLog);
					// Without test firmware, U7b is flashed right away and node 14 is unchecked so
					// it is not flashed again later. Then bit 13 and bit 15 of register 24 are
					// set, which the log records as connecting RS485.
					MODBUSMASTER.MaskWriteFunction(3,24,0b1000000000000000, 0b1000000000000000 ,TbLog);
					Writelog("RS485 connected.");
				}
				// Bit 10 is cleared in both branches.
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000010000000000, 0b0000000000000000 ,TbLog);
				Writelog("ST disconnected...");
				treeView1.Refresh();
				Application.DoEvents();
			}
			//PAMET CIP
			//UPLOAD TEST FW STLINK1 U27
			if (this.treeView1.Nodes[4].Checked == true)
			{
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000100000000000, 0b0000100000000000 ,TbLog);
				Writelog("ST connected...");
				// U27 is flashed with bit 11 set. The later U7b flash reuses bit 10, like U7a.
				UploadChip("U27",this.treeView1.Nodes[4]);
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000100000000000, 0b0000000000000000 ,TbLog);
				Writelog("ST disconnected...");
				treeView1.Refresh();
				Application.DoEvents();
			}
			
			//CALIBRATION AI8
			if (this.treeView1.Nodes[5].Checked == true)
			{
				// Only Calibration1600OhmAI8 puts register 24 into the state logged as 24 VAC
				// power. The calibration routines after it do not touch those bits.
				Calibration1600OhmAI8(treeView1.Nodes[5]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			if (this.treeView1.Nodes[6].Checked == true)
			{
				Calibration5000OhmAI8(treeView1.Nodes[6]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			
			//CALIBRATION AI16
			if (this.treeView1.Nodes[7].Checked == true)
			{
				Calibration1600OhmAI16(treeView1.Nodes[7]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			if (this.treeView1.Nodes[8].Checked == true)
			{
				Calibration5000OhmAI16(treeView1.Nodes[8]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			if (this.treeView1.Nodes[9].Checked == true)
			{
				Calibration10VAI16(treeView1.Nodes[9]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			if (this.treeView1.Nodes[10].Checked == true)
			{
				Calibration20mAAI16(treeView1.Nodes[10]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			
			//TEST AI
			if (this.treeView1.Nodes[11].Checked == true)
			{
				TestAI(treeView1.Nodes[11]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			
			//TEST DIDO
			if (this.treeView1.Nodes[12].Checked == true)
			{
				TestDIDO(treeView1.Nodes[12]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			
			//TEST AO
			if (this.treeView1.Nodes[13].Checked == true)
			{
				TestAO(treeView1.Nodes[13]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			
			
			//U7.6 IOCIP
			if (this.treeView1.Nodes[14].Checked == true)
			{
				// Reached only if node 14 is still checked. The no-test-firmware branch above
				// prevents this by flashing U7b early and unchecking the node.
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000010000000000, 0b0000010000000000 ,TbLog);
				Writelog("ST connected...");
				UploadChip("U7b",this.treeView1.Nodes[14]);
				MODBUSMASTER.MaskWriteFunction(3,25,0b0000010000000000, 0b0000000000000000 ,TbLog);
				Writelog("ST disconnected...");
			}
			
			//Max Power
			if (this.treeView1.Nodes[15].Checked == true)
			{
				// MaxPowertest clears register 24 and reapplies bits 0 and 2, the same bits
				// MinPowerTest sets.
				MaxPowertest(treeView1.Nodes[15]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			
			//SET ADDRESS
			if (this.treeView1.Nodes[16].Checked == true)
			{
				SetAddress(treeView1.Nodes[16]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			
			//SET REGISTER LIST
			if (this.treeView1.Nodes[17].Checked == true)
			{
				SetRegisterList(treeView1.Nodes[17]);
				treeView1.Refresh();
				Application.DoEvents();
			}
			// EndTest uploads protocol and log and waits for the board to be removed before the
			// label step. Lines CreateLabel appends to the protocol afterwards are not in the
			// uploaded copy.
			EndTest();
			
			//CREATE LABEL
			if (this.treeView1.Nodes[18].Checked == true)
			{
				// CreateLabel does nothing while error is set. ShowError also unchecks this node,
				// so a failed board does not reach it.
				CreateLabel(FormStart.moduleID,treeView1.Nodes[18]);
				treeView1.Refresh();
				Application.DoEvents();
			}
		}
		#endregion
		#region MinPowerTest()
		void MinPowerTest (TreeNode node)
		{
			double firstPower = 0;
			double secondPower = 0;
			
			// ":MEAS:POWE? CH1" asks the supply for CH1 output power, and the reply is read back
			// as one line.
			RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
			firstPower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".",","));
			// Sets bits 0 and 2 without clearing the other bits of register 24; the 3 s pause lets
			// the load settle before the second reading.
			MODBUSMASTER.MaskWriteFunction(3,24,0b0000000000000101, 0b0000000000000101 ,TbLog);
			System.Threading.Thread.Sleep(3000);
			RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
			secondPower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".",","));
			// Example: 1.10 W before and 4.37 W after gives 3.27 W, which lies inside the range.
			finalpower = secondPower - firstPower;

			// Display text only. The number is right-padded with '0' to at least four characters
			// and cut to three, so 3.27 appears as "3,2" under a comma culture.
			string minpower = finalpower.ToString().PadRight(4,'0').Substring(0,3);
			if (finalpower > 2.4 & finalpower < 4.3) 
			{ 
				Writelog("Min power(24V DC):  "+minpower+"W");
				Writeprotocol("PWR","Min power (24V DC): "+minpower+" (2,4 - 4,1) W","OK");
				node.BackColor = Color.LightGreen;
				node.Checked = false;
			}
			else
			{
				Writelog("Min power(24V DC):  "+minpower+"W");
				Writeprotocol("PWR","Min power (24V DC): "+minpower+" (2,4 - 4,1) W","ERROR");
				ShowError("Min power (24V DC):  "+minpower+"W \t\t|BAD|");
				node.BackColor = Color.Red;
				node.Checked = false;
			}
		}
		#endregion
		#region MaxPowertest() 
		/// <summary>
		/// Resets register 24 and reapplies bits 0 and 2. It then writes all ones to unit 2
		/// registers 24–25 and 4095, the top 12-bit value, to registers 26–33, and reads total CH1
		/// power after 3 s. Unlike MinPowerTest, it subtracts no baseline and writes only to the
		/// log.
		/// </summary>
		void MaxPowertest (TreeNode node)
		{
			// Writing 0 replaces the whole of register 24, dropping everything the calibration
			// steps set, before bits 0 and 2 are restored.
			MODBUSMASTER.WriteFunction(3,24,0b0000000000000000, TbLog);
			System.Threading.Thread.Sleep(3000);
			MODBUSMASTER.MaskWriteFunction(3,24, 0b0000000000000101, 0b0000000000000101 ,TbLog);
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.WriteFunction(2,24,65535,TbLog);
			MODBUSSLAVE.WriteFunction(2,25,65535,TbLog);
			MODBUSSLAVE.WriteFunction(2,26,4095,TbLog);
			MODBUSSLAVE.WriteFunction(2,27,4095,TbLog);
			MODBUSSLAVE.WriteFunction(2,28,4095,TbLog);
			MODBUSSLAVE.WriteFunction(2,29,4095,TbLog);
			MODBUSSLAVE.WriteFunction(2,30,4095,TbLog);
			MODBUSSLAVE.WriteFunction(2,31,4095,TbLog);
			MODBUSSLAVE.WriteFunction(2,32,4095,TbLog);
			MODBUSSLAVE.WriteFunction(2,33,4095,TbLog);
			System.Threading.Thread.Sleep(3000);
			RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
			maxpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".",","));
			
			// The range is exclusive at both ends, so exactly 12.0 W or 17.0 W fails.
			if (maxpower > 12 & maxpower < 17) 
			{ 
				Writelog("Max effective power (24V DC):  "+maxpower.ToString()+"W \t\t|OK|");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Max effective power (24V DC):  "+maxpower.ToString()+"W \t\t|BAD|");
				ShowError("Max effective power (24V DC):  "+maxpower.ToString()+"W");
				node.BackColor = Color.Red;
			}
			node.Checked = false;
		}
		#endregion
		
		#region Calibration AI8 16ti bitovy
		/// <summary>
		/// Powers the board through register 24, checks EEPROM initialisation, sets AI1–AI8 to the
		/// 0–1600 Ohm range and calibrates AI8: offset at the 0 Ohm selection, span at 1600 Ohm,
		/// then verification at 800 Ohm. Each calibration command first sets bit 7 of register 5 on
		/// unit 2 and then writes the command into bits 4–7. The waits after each resistor change
		/// give the reading time to settle.
		/// </summary>
		void Calibration1600OhmAI8 (TreeNode node)
		{
			// Register 24 is cleared and held off for 5 s. Then bit 6 and, in a second write, bits
			// 1 and 3 are set; bit 6 is released 5 s later, which the log records as disconnecting
			// INIT.
			MODBUSMASTER.WriteFunction(3,24,0b0000000000000000, TbLog);
			System.Threading.Thread.Sleep(5000);
			MODBUSMASTER.MaskWriteFunction(3,24, 0b0000000001000000, 0b0000000001000000 ,TbLog);
			MODBUSMASTER.MaskWriteFunction(3,24, 0b0000000000001010, 0b0000000000001010 ,TbLog);
			Writelog("Power connect 24VAC.");
			System.Threading.Thread.Sleep(5000);
			MODBUSMASTER.MaskWriteFunction(3,24, 0b0000000001000000, 0b0000000000000000 ,TbLog);
			Writelog("Disconnect INIT.");
			System.Threading.Thread.Sleep(2000);
			// Sets bit 4 of register 3 on unit 2 and reads the register back.
			MODBUSSLAVE.MaskWriteFunction(2,3,0b0000000000010000, 0b0000000000010000 ,TbLog);
		
			// Bit 10 (0x400) set is recorded as EEPROM initialised. Otherwise a protocol line with
			// an empty status is written, and the test continues without ShowError.
			MODBUSSLAVE.ReadFunction(2,3,TbLog,ref values);
			if ((values[0] & 0b10000000000)>0)
			{
				Writeprotocol("INIT","EEPROM initialization","OK");
			}
			else
			{
				Writeprotocol("INIT","EEPROM not initializating.","");
			}
			
			// Both range registers get 0x3333, the same 4-bit code 3 in every nibble. The log
			// pairs code 3 with 0–1600 Ohm; the other routines use 5 (5000 Ohm), 2 (0–10 V) and 4
			// (0–20 mA).
			MODBUSSLAVE.WriteFunction(2,7,0b0011001100110011,TbLog);
			MODBUSSLAVE.WriteFunction(2,8,0b0011001100110011,TbLog);
			Writelog("RXIO AI1-AI8 range 0-1600 Ohm.");
			
			// In register 25 of unit 3, bit 0 selects AI8, and bits 12, 13, 14 and 15 pick the 0,
			// 800, 1600 and 5000 Ohm positions, as the log lines beside each write show. The write
			// replaces the whole register, so only one channel and one resistor are selected at a
			// time.
			MODBUSMASTER.WriteFunction(3,25,0b0001000000000001, TbLog);
			Writelog("Set 0 Ohm on AI8.");
			System.Threading.Thread.Sleep(6000);
			MODBUSSLAVE.MaskWriteFunction(2,5,0b0000000010000000, 0b0000000010000000 ,TbLog);
			Writelog("Allow calibration.");
			System.Threading.Thread.Sleep(2000);
			// Writing 0b0010 into bits 4–7 (mask 0xF0, value 0x20) also clears bit 7, which was
			// set just before. Span uses 0x40 the same way, so every command is a two-write pair
			// in this order.
			MODBUSSLAVE.MaskWriteFunction(2,5,0b0000000011110000, 0b0000000000100000 ,TbLog);
			Writelog("Calibration offset.");
			System.Threading.Thread.Sleep(2000);
			
			// Span point: bit 14 with bit 0 selects 1600 Ohm on AI8, followed by the same
			// allow-then-command pair with value 0x40.
			MODBUSMASTER.WriteFunction(3,25,0b0100000000000001, TbLog);
			Writelog("Set 1600 Ohm on AI8.");
			System.Threading.Thread.Sleep(6000);
			MODBUSSLAVE.MaskWriteFunction(2,5,0b0000000010000000, 0b0000000010000000 ,TbLog);
			System.Threading.Thread.Sleep(2000);
			MODBUSSLAVE.MaskWriteFunction(2,5,0b0000000011110000, 0b0000000001000000 ,TbLog);
			Writelog("Calibration span.");
			System.Threading.Thread.Sleep(2000);
			
			
			// Verification point: bit 13 with bit 0 selects 800 Ohm, half of the calibrated 1600
			// Ohm range.
			MODBUSMASTER.WriteFunction(3,25,0b0010000000000001, TbLog);
			Writelog("Set 800 Ohm on AI8.");
			System.Threading.Thread.Sleep(6000);
			MODBUSSLAVE.ReadFunction(2,45,TbLog,ref values);
			// The reading in counts is compared with 8000, and the difference is divided by 10 to
			// give Ohm, so one count is 0.1 Ohm here. Example: 8013 gives Mistake 13 (pass, below
			// 20) and a deviation of 1.3 Ohm; 7975 gives Mistake 25 and fails.
			double Mistake = Math.Abs(values[0]-8000);
			double Deviation = values[0]-8000;
			Deviation = Deviation / 10;
			String Dev = String.Format("{0:F3}",Deviation);
			// The non-short-circuit & evaluates both sides. A pass also requires
			// MODBUSMASTER.readerror to be false.
			if (Mistake < 20 & !MODBUSMASTER.readerror) 
			{ 
				node.BackColor = Color.LightGreen;
				Writelog("Test AI8 ( 800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("CALIB","Test AI8 ( 800 Ohm) dev: "+Dev+" Ohm","OK");
			}
			else
			{
				Writelog("Test AI8 ( 800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("CALIB","Test AI8 ( 800 Ohm) dev: "+Dev+" Ohm","BAD");
				ShowError("Test AI8 ( 800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
				node.BackColor = Color.Red;
			}
			node.Checked = false;
			

		}
		
		/// <summary>
		/// Same offset, span and verification sequence as the 1600 Ohm routine, with AI1–AI8 set to
		/// code 5 and bit 15 used for span. Settling is shorter (3 s), there is no pause between
		/// allow and offset, and register 24 is not touched. Afterwards it reads AI1–AI7 from
		/// registers 38–44 and checks each against its own expected count within 50.
		/// </summary>
		void Calibration5000OhmAI8 (TreeNode node)
		{
			// Code 5 in every nibble of registers 7–8.
			MODBUSSLAVE.WriteFunction(2,7,0b0101010101010101,TbLog);
			MODBUSSLAVE.WriteFunction(2,8,0b0101010101010101,TbLog);
			Writelog("RXIO AI1-AI8 range 0-5000 Ohm.");
			
			MODBUSMASTER.WriteFunction(3,25,0b0001000000000001, TbLog);
			Writelog("Set 0 Ohm on AI8.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,5,0b0000000010000000, 0b0000000010000000 ,TbLog);
			Writelog("Allow calibration.");
			MODBUSSLAVE.MaskWriteFunction(2,5,0b0000000011110000, 0b0000000000100000 ,TbLog);
			Writelog("Calibration offset.");
			System.Threading.Thread.Sleep(2000);
			
			// Bit 15 with bit 0 is the 5000 Ohm position used for span in this range.
			MODBUSMASTER.WriteFunction(3,25,0b1000000000000001, TbLog);
			Writelog("Set 5000 Ohm on AI8.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,5,0b0000000010000000, 0b0000000010000000 ,TbLog);
			MODBUSSLAVE.MaskWriteFunction(2,5,0b0000000011110000, 0b0000000001000000 ,TbLog);
			Writelog("Calibration span.");
			System.Threading.Thread.Sleep(2000);
			
			
			MODBUSMASTER.WriteFunction(3,25,0b0010000000000001, TbLog);
			Writelog("Set 800 Ohm on AI8.");
			System.Threading.Thread.Sleep(3000);
			// Register 45 holds AI8. Registers 38–44, read below, hold AI1–AI7 in channel order.
			MODBUSSLAVE.ReadFunction(2,45,TbLog,ref values);
			double Mistake = Math.Abs(values[0]-8000);
			double Deviation = values[0]-8000;
			Deviation = Deviation / 10;
			String Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 20 & !MODBUSMASTER.readerror) 
			{ 
				node.BackColor = Color.LightGreen;
				Writelog("Test AI8 (5000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("CALIB","Test AI8 (5000 Ohm) dev: "+Dev+" Ohm","OK");
			}
			else
			{
				Writelog("Test AI8 (5000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("CALIB","Test AI8 (5000 Ohm) dev: "+Dev+" Ohm","BAD");
				ShowError("Test AI8 (5000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
				node.BackColor = Color.Red;
			}
			/////////////////////
			MODBUSSLAVE.ReadFunction(2,38,TbLog,ref values);
			// Each channel has its own expected count and passes within 50. Example: AI1 reading
			// 9930 gives Mistake 40 and passes, while 9950 gives 60 and fails. Each check
			// overwrites node.BackColor, so the colour left on screen is AI7's result; an earlier
			// failure is still recorded by ShowError through error.
			Mistake = Math.Abs(values[0]-9890);
			Deviation = values[0]-9890;
			Deviation = Deviation / 10;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI1 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI1 (1000 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI1 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI1 (1000 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI1 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			//////////////////
			MODBUSSLAVE.ReadFunction(2,39,TbLog,ref values);
			Mistake = Math.Abs(values[0]-9920);
			Deviation = values[0]-9920;
			Deviation = Deviation / 10;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI2 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI2 (1000 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI2 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI2 (1000 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI2 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			/////////////////
			MODBUSSLAVE.ReadFunction(2,40,TbLog,ref values);
			Mistake = Math.Abs(values[0]-9910);
			Deviation = values[0]-9910;
			Deviation = Deviation / 10;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI3 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI3 (1000 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI3 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI3 (1000 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI3 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			////////
			MODBUSSLAVE.ReadFunction(2,41,TbLog,ref values);
			Mistake = Math.Abs(values[0]-9940);
			Deviation = values[0]-9940;
			Deviation = Deviation / 10;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI4 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI4 (1000 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI4 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI4 (1000 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI4 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			//////////////////
			MODBUSSLAVE.ReadFunction(2,42,TbLog,ref values);
			Mistake = Math.Abs(values[0]-9920);
			Deviation = values[0]-9920;
			Deviation = Deviation / 10;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI5 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI5 (1000 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI5 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI5 (1000 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI5 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			/////////
			MODBUSSLAVE.ReadFunction(2,43,TbLog,ref values);
			Mistake = Math.Abs(values[0]-9870);
			Deviation = values[0]-9870;
			Deviation = Deviation / 10;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI6 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI6 (1000 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI6 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI6 (1000 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI6 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			/////////
			MODBUSSLAVE.ReadFunction(2,44,TbLog,ref values);
			Mistake = Math.Abs(values[0]-9930);
			Deviation = values[0]-9930;
			Deviation = Deviation / 10;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI7 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI7 (1000 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI7 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI7 (1000 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI7 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			
			node.Checked = false;
		}

//TEST AI16
		void Calibration1600OhmAI16 (TreeNode node)
		{
			// Same steps as the AI8 routine but for AI9–AI16. Range registers are 9–10,
			// calibration commands go to register 6, AI16 is selected by bit 7 of register 25 and
			// read from register 53. Settling is 3 s and it ends by writing 0 to register 25.
			MODBUSSLAVE.WriteFunction(2,9,0b0011001100110011,TbLog);
			MODBUSSLAVE.WriteFunction(2,10,0b0011001100110011,TbLog);
			Writelog("RXIO AI9-AI16 range 0-1600 Ohm.");
			
			MODBUSMASTER.WriteFunction(3,25,0b0001000010000000, TbLog);
			Writelog("Set 0 Ohm on AI16.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000010000000, 0b0000000010000000 ,TbLog);
			Writelog("Allow calibration.");
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000011110000, 0b0000000000100000 ,TbLog);
			Writelog("Calibration offset.");
			System.Threading.Thread.Sleep(2000);
			
			MODBUSMASTER.WriteFunction(3,25,0b0100000010000000, TbLog);
			Writelog("Set 1600 Ohm on AI16.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000010000000, 0b0000000010000000 ,TbLog);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000011110000, 0b0000000001000000 ,TbLog);
			Writelog("Calibration span.");
			System.Threading.Thread.Sleep(2000);
			
			
			MODBUSMASTER.WriteFunction(3,25,0b0010000010000000, TbLog);
			Writelog("Set 800 Ohm on AI16.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,53,TbLog,ref values);
			double Mistake = Math.Abs(values[0]-8000);
			double Deviation = values[0]-8000;
			Deviation = Deviation / 10;
			String Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 20 & !MODBUSMASTER.readerror) 
			{ 
				node.BackColor = Color.LightGreen;
				Writelog("Test AI16 ( 800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("CALIB","Test AI16 ( 800 Ohm) dev: "+Dev+" Ohm","OK");
			}
			else
			{
				Writelog("Test AI16 ( 800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("CALIB","Test AI16 ( 800 Ohm) dev: "+Dev+" Ohm","BAD");
				ShowError("Test AI16 ( 800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
				node.BackColor = Color.Red;
			}
			node.Checked = false;
			// Clears all channel and resistor selections. The 5000 Ohm routine below reselects its
			// own.
			MODBUSMASTER.WriteFunction(3,25,0b0000000000000000, TbLog);

		}
		
		/// <summary>
		/// The 5000 Ohm counterpart for AI16, with the same 800 Ohm verification. It leaves
		/// register 25 with the 800 Ohm AI16 selection set.
		/// </summary>
		void Calibration5000OhmAI16 (TreeNode node)
		{
			MODBUSSLAVE.WriteFunction(2,9,0b0101010101010101,TbLog);
			MODBUSSLAVE.WriteFunction(2,10,0b0101010101010101,TbLog);
			Writelog("RXIO AI9-AI16 range 0-5000 Ohm.");
			MODBUSMASTER.WriteFunction(3,25,0b0001000010000000, TbLog);
			Writelog("Set 0 Ohm on AI16.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000010000000, 0b0000000010000000 ,TbLog);
			Writelog("Allow calibration.");
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000011110000, 0b0000000000100000 ,TbLog);
			Writelog("Calibration offset.");
			System.Threading.Thread.Sleep(2000);
			
			// Bit 15 with bit 7 selects the 5000 Ohm span on AI16.
			MODBUSMASTER.WriteFunction(3,25,0b1000000010000000, TbLog);
			Writelog("Set 5000 Ohm on AI16.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000010000000, 0b0000000010000000 ,TbLog);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000011110000, 0b0000000001000000 ,TbLog);
			Writelog("Calibration span.");
			System.Threading.Thread.Sleep(2000);
			
			
			// Bit 13 with bit 7 selects the 800 Ohm check on AI16. Register 53 is read with the
			// same 0.1 Ohm per count rule and the 20-count limit.
			MODBUSMASTER.WriteFunction(3,25,0b0010000010000000, TbLog);
			Writelog("Set 800 Ohm on AI16.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,53,TbLog,ref values);
			double Mistake = Math.Abs(values[0]-8000);
			double Deviation = values[0]-8000;
			Deviation = Deviation / 10;
			String Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 20 & !MODBUSMASTER.readerror) 
			{ 
				node.BackColor = Color.LightGreen;
				Writelog("Test AI16 ( 800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("CALIB","Test AI16 ( 800 Ohm) dev: "+Dev+" Ohm","OK");
			}
			else
			{
				Writelog("Test AI16 ( 800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("CALIB","Test AI16 ( 800 Ohm) dev: "+Dev+" Ohm","BAD");
				ShowError("Test AI16 ( 800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
				node.BackColor = Color.Red;
			}
			node.Checked = false;
		}
		
		/// <summary>
		/// Sets AI9–AI16 to code 2 and calibrates the offset at the 0 Ohm selection. It then leaves
		/// only bit 7 in register 25, drives CH2 at 10 V with a 1 A limit, sets bit 4 of register
		/// 24 and calibrates span. Finally it lowers CH2 to 5 V and expects 5000 counts, one count
		/// per mV.
		/// </summary>
		void Calibration10VAI16 (TreeNode node)
		{
			MODBUSSLAVE.WriteFunction(2,9,0b0010001000100010,TbLog);
			MODBUSSLAVE.WriteFunction(2,10,0b0010001000100010,TbLog);
			Writelog("RXIO AI9-AI16 range 0-10V.");
			MODBUSMASTER.WriteFunction(3,25,0b0001000010000000, TbLog);
			Writelog("Set 0 Ohm on AI16.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000010000000, 0b0000000010000000 ,TbLog);
			Writelog("Allow calibration.");
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000011110000, 0b0000000000100000 ,TbLog);
			Writelog("Calibration offset.");
			System.Threading.Thread.Sleep(2000);
			
			// With only bit 7 left, no resistor position is selected while the supply voltage
			// drives the span.
			MODBUSMASTER.WriteFunction(3,25,0b0000000010000000, TbLog);
			System.Threading.Thread.Sleep(2000);
			// Each SCPI command is followed by 100 ms so the supply takes them one at a time.
			// ":INST CH2" selects the channel that the following :CURR and :VOLT apply to.
			RIGOLDP832A.writeLine(":INST CH2");System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine(":CURR 1");System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine(":VOLT 10");System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine(":OUTP CH2,ON");System.Threading.Thread.Sleep(100);
			Writelog("Power source mode:CH2,10V,1A,ON");
			System.Threading.Thread.Sleep(2000);
			// Bit 4 of register 24 stays set for the span and the verification and is cleared at
			// the end of the routine.
			MODBUSMASTER.MaskWriteFunction(3,24,0b0000000000010000, 0b0000000000010000 ,TbLog);
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000010000000, 0b0000000010000000 ,TbLog);
			Writelog("Allow calibration.");
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000011110000, 0b0000000001000000 ,TbLog);
			Writelog("Calibration span.");
			System.Threading.Thread.Sleep(2000);
			
			
			RIGOLDP832A.writeLine(":INST CH2");System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine(":CURR 1");System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine(":VOLT 5");System.Threading.Thread.Sleep(100);
			Writelog("Set 5V ");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,53,TbLog,ref values);
			// Expected 5000 counts at 5 V, with the deviation divided by 1000 for volts. Example:
			// 5012 gives Mistake 12 (pass, below 20) and 0.012 V; 4975 gives 25 and fails.
			double Mistake = Math.Abs(values[0]-5000);
			double Deviation = values[0]-5000;
			Deviation = Deviation / 1000;
			String Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 20 & !MODBUSMASTER.readerror) 
			{ 
				node.BackColor = Color.LightGreen;
				Writelog("Test AI16 (0-10V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("CALIB","Test AI16 (0-10V) dev: "+Dev+" V","OK");
			}
			else
			{
				node.BackColor = Color.Red;
				Writelog("Test AI16 (0-10V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("CALIB","Test AI16 (0-10V) dev: "+Dev+" V","BAD");
				ShowError("Test AI16 (0-10 V)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			node.Checked = false;
			// Bit 4 is cleared and 5 s allowed before the next step. CH2 is left on here; only
			// Calibration20mAAI16 switches it off.
			MODBUSMASTER.MaskWriteFunction(3,24,0b0000000000010000, 0b0000000000000000 ,TbLog);
			System.Threading.Thread.Sleep(5000);
		}
		
		/// <summary>
		/// Same flow as the 10 V routine with code 4 (0–20 mA). Span is taken with CH2 at 2.5 V and
		/// verification at 1.25 V, expecting 10000 counts within 40; the deviation is divided by
		/// 1000 and labelled V. It ends by clearing bit 4 of register 24 and switching CH2 off.
		/// </summary>
		void Calibration20mAAI16 (TreeNode node)
		{
			MODBUSSLAVE.WriteFunction(2,9,0b0100010001000100,TbLog);
			MODBUSSLAVE.WriteFunction(2,10,0b0100010001000100,TbLog);
			Writelog("RXIO AI9-AI16 range 0-20mA.");
			MODBUSMASTER.WriteFunction(3,25,0b0001000010000000, TbLog);
			Writelog("Set 0 Ohm on AI16.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000010000000, 0b0000000010000000 ,TbLog);
			Writelog("Allow calibration.");
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000011110000, 0b0000000000100000 ,TbLog);
			Writelog("Calibration offset.");
			System.Threading.Thread.Sleep(2000);
			
			// Only bit 7 remains in register 25, so the span is driven by CH2 and not by a
			// resistor position.
			MODBUSMASTER.WriteFunction(3,25,0b0000000010000000, TbLog);
			System.Threading.Thread.Sleep(2000);
			RIGOLDP832A.writeLine(":INST CH2");System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine(":CURR 1");System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine(":VOLT 2.5");System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine(":OUTP CH2,ON");System.Threading.Thread.Sleep(100);
			Writelog("Power source mode:CH2,2.5V,1A,ON");
			System.Threading.Thread.Sleep(2000);
			MODBUSMASTER.MaskWriteFunction(3,24,0b0000000000010000, 0b0000000000010000 ,TbLog);
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000010000000, 0b0000000010000000 ,TbLog);
			Writelog("Allow calibration.");
			MODBUSSLAVE.MaskWriteFunction(2,6,0b0000000011110000, 0b0000000001000000 ,TbLog);
			Writelog("Calibration span.");
			System.Threading.Thread.Sleep(2000);
			
			
			RIGOLDP832A.writeLine(":INST CH2");System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine(":CURR 1");System.Threading.Thread.Sleep(100);
			// Verification at half the span voltage, 1.25 V of 2.5 V.
			RIGOLDP832A.writeLine(":VOLT 1.25");System.Threading.Thread.Sleep(100);
			Writelog("Set 1.25V ");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,53,TbLog,ref values);
			// Example: 10025 gives Mistake 25 and passes; 9955 gives 45 and fails.
			double Mistake = Math.Abs(values[0]-10000);
			double Deviation = values[0]-10000;
			Deviation = Deviation / 1000;
			String Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 40 & !MODBUSMASTER.readerror) 
			{ 
				node.BackColor = Color.LightGreen;
				Writelog("Test AI16 (0-20mA)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("CALIB","Test AI16 (0-20mA) dev: "+Dev+" V","OK");
			}
			else
			{
				node.BackColor = Color.Red;
				Writelog("Test AI16 (0-20mA)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("CALIB","Test AI16 (0-20mA) dev: "+Dev+" V","BAD");
				ShowError("Test AI16 (0-20mA)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			node.Checked = false;
			MODBUSMASTER.MaskWriteFunction(3,24,0b0000000000010000, 0b0000000000000000 ,TbLog);
			RIGOLDP832A.writeLine(":OUTP CH2,OFF");System.Threading.Thread.Sleep(100);
		}
		#endregion
		
		
		#region TestAI
		/// <summary>
		/// Puts AI9–AI16 in the 0–1600 Ohm range and checks each channel. AI9 is compared with 9910
		/// without a new selection write. AI10–AI16 are checked at 800 Ohm by setting bit 13 plus
		/// the channel bit 1–7 of register 25 (AI10 on bit 1 through AI16 on bit 7). Readings come
		/// from registers 46–53 in channel order, pass within 50 counts, and the deviation text is
		/// divided by 1000.
		/// </summary>
		void TestAI(TreeNode node)
		{
			// Replaces the 0–20 mA code left by the previous step with code 3 in registers 9–10.
			MODBUSSLAVE.WriteFunction(2,9,0b0011001100110011,TbLog);
			MODBUSSLAVE.WriteFunction(2,10,0b0011001100110011,TbLog);
			Writelog("RXIO AI9-AI16 range 0-1600 Ohm.");

			Writelog("Set 1000 Ohm on AI9.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,46,TbLog,ref values);
			double Mistake = Math.Abs(values[0]-9910);
			double Deviation = values[0]-9910;
			Deviation = Deviation / 1000;
			String Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI9 (1000 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" 800 Ohm\t|OK|");
				Writeprotocol("Test AI9 (1000 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI9 (1000 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" 800 Ohm\t|BAD|");
				Writeprotocol("Test AI9 (1000 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI9 (1000 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" 800 Ohm");
			}
			//////////
			MODBUSMASTER.WriteFunction(3,25,0b0010000000000010, TbLog);
			Writelog("Set 800 Ohm on AI10.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,47,TbLog,ref values);
			// Example: AI10 reading 8032 gives Mistake 32 and passes; 7940 gives 60 and fails. As
			// in the AI8 routine, the node colour ends as the last channel's result.
			Mistake = Math.Abs(values[0]-8000);
			Deviation = values[0]-8000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI10 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI10 (800 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI10 (800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI10 (800 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI10 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			//////
			MODBUSMASTER.WriteFunction(3,25,0b0010000000000100, TbLog);
			Writelog("Set 800 Ohm on AI11.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,48,TbLog,ref values);
			Mistake = Math.Abs(values[0]-8000);
			Deviation = values[0]-8000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI11 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI11 (800 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI11 (800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI11 (800 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI11 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			//////
			MODBUSMASTER.WriteFunction(3,25,0b0010000000001000, TbLog);
			Writelog("Set 800 Ohm on AI12.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,49,TbLog,ref values);
			Mistake = Math.Abs(values[0]-8000);
			Deviation = values[0]-8000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI12 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI12 (800 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI12 (800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI12 (800 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI12 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			//////
			MODBUSMASTER.WriteFunction(3,25,0b0010000000010000, TbLog);
			Writelog("Set 800 Ohm on AI13.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,50,TbLog,ref values);
			Mistake = Math.Abs(values[0]-8000);
			Deviation = values[0]-8000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI13 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI13 (800 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI13 (800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI13 (800 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI13 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			//////
			MODBUSMASTER.WriteFunction(3,25,0b0010000000100000, TbLog);
			Writelog("Set 800 Ohm on AI14.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,51,TbLog,ref values);
			Mistake = Math.Abs(values[0]-8000);
			Deviation = values[0]-8000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI14 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI14 (800 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI14 (800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI14 (800 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI14 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			//////
			MODBUSMASTER.WriteFunction(3,25,0b0010000001000000, TbLog);
			Writelog("Set 800 Ohm on AI15.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,52,TbLog,ref values);
			Mistake = Math.Abs(values[0]-8000);
			Deviation = values[0]-8000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI15 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI15 (800 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI15 (800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI15 (800 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI15 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			//////
			MODBUSMASTER.WriteFunction(3,25,0b0010000010000000, TbLog);
			Writelog("Set 800 Ohm on AI16.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,53,TbLog,ref values);
			Mistake = Math.Abs(values[0]-8000);
			Deviation = values[0]-8000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < 50 & !MODBUSMASTER.readerror) 
			{ 
				Writelog("Test AI16 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|OK|");
				Writeprotocol("Test AI16 (800 Ohm)","dev: "+Dev+" Ohm","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("Test AI16 (800 Ohm)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm\t|BAD|");
				Writeprotocol("Test AI16 (800 Ohm)","dev: "+Dev+" Ohm","BAD");
				node.BackColor = Color.Red;
				ShowError("Test AI16 (800 Ohm)\t\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" Ohm");
			}
			
			node.Checked = false;
		}
		#endregion
		
		#region TestDIDO
		/// <summary>
		/// Writes an alternating pattern to output registers 24 and 25 of unit 2 and checks that
		/// input registers 36 (DI1–DI16, DI1 at bit 0) and 37 (DI17–DI32) read the same pattern bit
		/// for bit. The first phase uses 0x5555 (bits 0, 2, … high) and the second 0xAAAA. A
		/// failure offers a repeat through the again label, and the outputs are zeroed at the end.
		/// </summary>
		void TestDIDO (TreeNode node)
		{
			
			// Re-entry point for a repeat. The node starts green here, and any failing bit below
			// turns it red.
			again:
			node.BackColor = Color.LightGreen;
			// The 1 s gap between the two output registers and the 3 s wait before reading let the
			// inputs settle.
			MODBUSSLAVE.WriteFunction(2,24,0b0101010101010101,TbLog);
			System.Threading.Thread.Sleep(1000);
			MODBUSSLAVE.WriteFunction(2,25,0b0101010101010101,TbLog);
			Writelog("Set odd DO-DI.");
			System.Threading.Thread.Sleep(3000);
			// With 0x5555 written, DI1 (bit 0) must read 1, DI2 (bit 1) must read 0, and so on. An
			// input stuck at either level fails in one of the two phases, and so do two
			// neighbouring inputs that always read the same value.
			MODBUSSLAVE.ReadFunction(2,36,TbLog,ref values);
			//1.rada
			//DI1
			if ((values[0] & 0b0000000000000001) >0)
			{
				Writelog("Test DI1 \t\t\t|OK|");
				Writeprotocol("Test DI1"," ","OK");
			}
			else
			{
				Writelog("Test DI1 \t\t\t|BAD|");
				Writeprotocol("Test DI1"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 1 - BAD");
			}
			//DI2
			if ((values[0] & 0b0000000000000010) == 0)
			{
				Writelog("Test DI2 \t\t\t|OK|");
				Writeprotocol("Test DI2"," ","OK");
			}
			else
			{
				Writelog("Test DI2 \t\t\t|BAD|");
				Writeprotocol("Test DI2"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 2 - BAD");
			}
			//DI3
			if ((values[0] & 0b0000000000000100) >0)
			{
				Writelog("Test DI3 \t\t\t|OK|");
				Writeprotocol("Test DI3"," ","OK");
			}
			else
			{
				Writelog("Test DI3 \t\t\t|BAD|");
				Writeprotocol("Test DI3"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 3 - BAD");
			}
			//DI4
			if ((values[0] & 0b0000000000001000) == 0)
			{
				Writelog("Test DI4 \t\t\t|OK|");
				Writeprotocol("Test DI4"," ","OK");
			}
			else
			{
				Writelog("Test DI4 \t\t\t|BAD|");
				Writeprotocol("Test DI4"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 4 - BAD");
			}
			//DI5
			if ((values[0] & 0b0000000000010000) >0)
			{
				Writelog("Test DI5 \t\t\t|OK|");
				Writeprotocol("Test DI5"," ","OK");
			}
			else
			{
				Writelog("Test DI5 \t\t\t|BAD|");
				Writeprotocol("Test DI5"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 5 - BAD");
			}
			//DI6
			if ((values[0] & 0b0000000000100000) == 0)
			{
				Writelog("Test DI6 \t\t\t|OK|");
				Writeprotocol("Test DI6"," ","OK");
			}
			else
			{
				Writelog("Test DI6 \t\t\t|BAD|");
				Writeprotocol("Test DI6"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 6 - BAD");
			}
			//DI7
			if ((values[0] & 0b0000000001000000) >0)
			{
				Writelog("Test DI7 \t\t\t|OK|");
				Writeprotocol("Test DI7"," ","OK");
			}
			else
			{
				Writelog("Test DI7 \t\t\t|BAD|");
				Writeprotocol("Test DI7"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 7 - BAD");
			}
			//DI8
			if ((values[0] & 0b0000000010000000) == 0)
			{
				Writelog("Test DI8 \t\t\t|OK|");
				Writeprotocol("Test DI8"," ","OK");
			}
			else
			{
				Writelog("Test DI8 \t\t\t|BAD|");
				Writeprotocol("Test DI8"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 8 - BAD");
			}
			
			//2.rada
			//DI9
			if ((values[0] & 0b0000000100000000) >0)
			{
				Writelog("Test DI9 \t\t\t|OK|");
				Writeprotocol("Test DI9"," ","OK");
			}
			else
			{
				Writelog("Test DI9 \t\t\t|BAD|");
				Writeprotocol("Test DI9"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 9 - BAD");
			}
			//DI10
			if ((values[0] & 0b0000001000000000) == 0)
			{
				Writelog("Test DI10 \t\t\t|OK|");
				Writeprotocol("Test DI10"," ","OK");
			}
			else
			{
				Writelog("Test DI10 \t\t\t|BAD|");
				Writeprotocol("Test DI10"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 10 - BAD");
			}
			//DI11
			if ((values[0] & 0b0000010000000000) >0)
			{
				Writelog("Test DI11 \t\t\t|OK|");
				Writeprotocol("Test DI11"," ","OK");
			}
			else
			{
				Writelog("Test DI11 \t\t\t|BAD|");
				Writeprotocol("Test DI11"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 11 - BAD");
			}
			//DI12
			if ((values[0] & 0b0000100000000000) == 0)
			{
				Writelog("Test DI12 \t\t\t|OK|");
				Writeprotocol("Test DI12"," ","OK");
			}
			else
			{
				Writelog("Test DI12 \t\t\t|BAD|");
				Writeprotocol("Test DI12"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 12 - BAD");
			}
			//DI13
			if ((values[0] & 0b0001000000000000) >0)
			{
				Writelog("Test DI13 \t\t\t|OK|");
				Writeprotocol("Test DI13"," ","OK");
			}
			else
			{
				Writelog("Test DI13 \t\t\t|BAD|");
				Writeprotocol("Test DI13"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 13 - BAD");
			}
			//DI14
			if ((values[0] & 0b0010000000000000) == 0)
			{
				Writelog("Test DI14 \t\t\t|OK|");
				Writeprotocol("Test DI14"," ","OK");
			}
			else
			{
				Writelog("Test DI14 \t\t\t|BAD|");
				Writeprotocol("Test DI14"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 14 - BAD");
			}
			//DI15
			if ((values[0] & 0b0100000000000000) >0)
			{
				Writelog("Test DI15 \t\t\t|OK|");
				Writeprotocol("Test DI15"," ","OK");
			}
			else
			{
				Writelog("Test DI15 \t\t\t|BAD|");
				Writeprotocol("Test DI15"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 15 - BAD");
			}
			//DI16
			if ((values[0] & 0b1000000000000000) == 0)
			{
				Writelog("Test DI16 \t\t\t|OK|");
				Writeprotocol("Test DI16"," ","OK");
			}
			else
			{
				Writelog("Test DI16 \t\t\t|BAD|");
				Writeprotocol("Test DI16"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 16 - BAD");
			}
			
			// Register 37 carries DI17–DI32 with the same layout, DI17 at bit 0. This read
			// replaces values[0], so register 36 must be fully checked first.
			MODBUSSLAVE.ReadFunction(2,37,TbLog,ref values);
			//1.rada
			//DI17
			if ((values[0] & 0b0000000000000001) >0)
			{
				Writelog("Test DI17 \t\t\t|OK|");
				Writeprotocol("Test DI17"," ","OK");
			}
			else
			{
				Writelog("Test DI17 \t\t\t|BAD|");
				Writeprotocol("Test DI17"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 17 - BAD");
			}
			//DI18
			if ((values[0] & 0b0000000000000010) == 0)
			{
				Writelog("Test DI18 \t\t\t|OK|");
				Writeprotocol("Test DI18"," ","OK");
			}
			else
			{
				Writelog("Test DI18 \t\t\t|BAD|");
				Writeprotocol("Test DI18"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 18 - BAD");
			}
			//DI19
			if ((values[0] & 0b0000000000000100) >0)
			{
				Writelog("Test DI19 \t\t\t|OK|");
				Writeprotocol("Test DI19"," ","OK");
			}
			else
			{
				Writelog("Test DI19 \t\t\t|BAD|");
				Writeprotocol("Test DI19"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 19 - BAD");
			}
			//DI20
			if ((values[0] & 0b0000000000001000) == 0)
			{
				Writelog("Test DI20 \t\t\t|OK|");
				Writeprotocol("Test DI20"," ","OK");
			}
			else
			{
				Writelog("Test DI20 \t\t\t|BAD|");
				Writeprotocol("Test DI20"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 20 - BAD");
			}
			//DI21
			if ((values[0] & 0b0000000000010000) >0)
			{
				Writelog("Test DI21 \t\t\t|OK|");
				Writeprotocol("Test DI21"," ","OK");
			}
			else
			{
				Writelog("Test DI21 \t\t\t|BAD|");
				Writeprotocol("Test DI21"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 21 - BAD");
			}
			//DI22
			if ((values[0] & 0b0000000000100000) == 0)
			{
				Writelog("Test DI22 \t\t\t|OK|");
				Writeprotocol("Test DI22"," ","OK");
			}
			else
			{
				Writelog("Test DI22 \t\t\t|BAD|");
				Writeprotocol("Test DI22"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 22 - BAD");
			}
			//DI23
			if ((values[0] & 0b0000000001000000) >0)
			{
				Writelog("Test DI23 \t\t\t|OK|");
				Writeprotocol("Test DI23"," ","OK");
			}
			else
			{
				Writelog("Test DI23 \t\t\t|BAD|");
				Writeprotocol("Test DI23"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 23 - BAD");
			}
			//DI24
			if ((values[0] & 0b0000000010000000) == 0)
			{
				Writelog("Test DI24 \t\t\t|OK|");
				Writeprotocol("Test DI24"," ","OK");
			}
			else
			{
				Writelog("Test DI24 \t\t\t|BAD|");
				Writeprotocol("Test DI24"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 24 - BAD");
			}
			
			//2.rada
			//DI25
			if ((values[0] & 0b0000000100000000) >0)
			{
				Writelog("Test DI25 \t\t\t|OK|");
				Writeprotocol("Test DI25"," ","OK");
			}
			else
			{
				Writelog("Test DI25 \t\t|BAD|");
				Writeprotocol("Test DI25"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 25 - BAD");
			}
			//DI26
			if ((values[0] & 0b0000001000000000) == 0)
			{
				Writelog("Test DI26 \t\t\t|OK|");
				Writeprotocol("Test DI26"," ","OK");
			}
			else
			{
				Writelog("Test DI26 \t\t\t|BAD|");
				Writeprotocol("Test DI26"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 26 - BAD");
			}
			//DI27
			if ((values[0] & 0b0000010000000000) >0)
			{
				Writelog("Test DI27 \t\t\t|OK|");
				Writeprotocol("Test DI27"," ","OK");
			}
			else
			{
				Writelog("Test DI27 \t\t\t|BAD|");
				Writeprotocol("Test DI27"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 27 - BAD");
			}
			//DI28
			if ((values[0] & 0b0000100000000000) == 0)
			{
				Writelog("Test DI28 \t\t\t|OK|");
				Writeprotocol("Test DI28"," ","OK");
			}
			else
			{
				Writelog("Test DI28 \t\t\t|BAD|");
				Writeprotocol("Test DI28"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 28 - BAD");
			}
			//DI29
			if ((values[0] & 0b0001000000000000) >0)
			{
				Writelog("Test DI29 \t\t\t|OK|");
				Writeprotocol("Test DI29"," ","OK");
			}
			else
			{
				Writelog("Test DI29 \t\t\t|BAD|");
				Writeprotocol("Test DI29"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 29 - BAD");
			}
			//DI30
			if ((values[0] & 0b0010000000000000) == 0)
			{
				Writelog("Test DI30 \t\t\t|OK|");
				Writeprotocol("Test DI30"," ","OK");
			}
			else
			{
				Writelog("Test DI30 \t\t\t|BAD|");
				Writeprotocol("Test DI30"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 30 - BAD");
			}
			//DI31
			if ((values[0] & 0b0100000000000000) >0)
			{
				Writelog("Test DI31 \t\t\t|OK|");
				Writeprotocol("Test DI31"," ","OK");
			}
			else
			{
				Writelog("Test DI31 \t\t\t|BAD|");
				Writeprotocol("Test DI31"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 31 - BAD");
			}
			//DI32
			if ((values[0] & 0b1000000000000000) == 0)
			{
				Writelog("Test DI32 \t\t\t|OK|");
				Writeprotocol("Test DI32"," ","OK");
			}
			else
			{
				Writelog("Test DI32 \t\t\t|BAD|");
				Writeprotocol("Test DI32"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 32 - BAD");
			}
			
			
			// Second phase with the inverted pattern 0xAAAA. Every bit expected to be 1 above is
			// now expected to be 0, and the other way round.
			MODBUSSLAVE.WriteFunction(2,24,0b1010101010101010,TbLog);
			System.Threading.Thread.Sleep(1000);
			MODBUSSLAVE.WriteFunction(2,25,0b1010101010101010,TbLog);
			Writelog("Set even DO-DI.");
			System.Threading.Thread.Sleep(3000);
			MODBUSSLAVE.ReadFunction(2,36,TbLog,ref values);
			//1.rada
			//DI1
			if ((values[0] & 0b0000000000000001) == 0)
			{
				Writelog("Test DI1 \t\t\t|OK|");
				Writeprotocol("Test DI1"," ","OK");
			}
			else
			{
				Writelog("Test DI1 \t\t\t|BAD|");
				Writeprotocol("Test DI1"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 1 - BAD");
			}
			//DI2
			if ((values[0] & 0b0000000000000010) > 0)
			{
				Writelog("Test DI2 \t\t\t|OK|");
				Writeprotocol("Test DI2"," ","OK");
			}
			else
			{
				Writelog("Test DI2 \t\t\t|BAD|");
				Writeprotocol("Test DI2"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 2 - BAD");
			}
			//DI3
			if ((values[0] & 0b0000000000000100) == 0)
			{
				Writelog("Test DI3 \t\t\t|OK|");
				Writeprotocol("Test DI3"," ","OK");
			}
			else
			{
				Writelog("Test DI3 \t\t\t|BAD|");
				Writeprotocol("Test DI3"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 3 - BAD");
			}
			//DI4
			if ((values[0] & 0b0000000000001000) >0)
			{
				Writelog("Test DI4 \t\t\t|OK|");
				Writeprotocol("Test DI4"," ","OK");
			}
			else
			{
				Writelog("Test DI4 \t\t\t|BAD|");
				Writeprotocol("Test DI4"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 4 - BAD");
			}
			//DI5
			if ((values[0] & 0b0000000000010000) == 0)
			{
				Writelog("Test DI5 \t\t\t|OK|");
				Writeprotocol("Test DI5"," ","OK");
			}
			else
			{
				Writelog("Test DI5 \t\t\t|BAD|");
				Writeprotocol("Test DI5"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 5 - BAD");
			}
			//DI6
			if ((values[0] & 0b0000000000100000) >0)
			{
				Writelog("Test DI6 \t\t\t|OK|");
				Writeprotocol("Test DI6"," ","OK");
			}
			else
			{
				Writelog("Test DI6 \t\t\t|BAD|");
				Writeprotocol("Test DI6"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 6 - BAD");
			}
			//DI7
			if ((values[0] & 0b0000000001000000) == 0)
			{
				Writelog("Test DI7 \t\t\t|OK|");
				Writeprotocol("Test DI7"," ","OK");
			}
			else
			{
				Writelog("Test DI7 \t\t\t|BAD|");
				Writeprotocol("Test DI7"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 7 - BAD");
			}
			//DI8
			if ((values[0] & 0b0000000010000000) > 0)
			{
				Writelog("Test DI8 \t\t\t|OK|");
				Writeprotocol("Test DI8"," ","OK");
			}
			else
			{
				Writelog("Test DI8 \t\t\t|BAD|");
				Writeprotocol("Test DI8"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 8 - BAD");
			}
			
			//2.rada
			//DI9
			if ((values[0] & 0b0000000100000000) == 0)
			{
				Writelog("Test DI9 \t\t\t|OK|");
				Writeprotocol("Test DI9"," ","OK");
			}
			else
			{
				Writelog("Test DI9 \t\t\t|BAD|");
				Writeprotocol("Test DI9"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 9 - BAD");
			}
			//DI10
			if ((values[0] & 0b0000001000000000) > 0)
			{
				Writelog("Test DI10 \t\t\t|OK|");
				Writeprotocol("Test DI10"," ","OK");
			}
			else
			{
				Writelog("Test DI10 \t\t\t|BAD|");
				Writeprotocol("Test DI10"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 10 - BAD");
			}
			//DI11
			if ((values[0] & 0b0000010000000000) == 0)
			{
				Writelog("Test DI11 \t\t\t|OK|");
				Writeprotocol("Test DI11"," ","OK");
			}
			else
			{
				Writelog("Test DI11 \t\t\t|BAD|");
				Writeprotocol("Test DI11"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 11 - BAD");
			}
			//DI12
			if ((values[0] & 0b0000100000000000) >0)
			{
				Writelog("Test DI12 \t\t\t|OK|");
				Writeprotocol("Test DI12"," ","OK");
			}
			else
			{
				Writelog("Test DI12 \t\t\t|BAD|");
				Writeprotocol("Test DI12"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 12 - BAD");
			}
			//DI13
			if ((values[0] & 0b0001000000000000) == 0)
			{
				Writelog("Test DI13 \t\t\t|OK|");
				Writeprotocol("Test DI13"," ","OK");
			}
			else
			{
				Writelog("Test DI13 \t\t\t|BAD|");
				Writeprotocol("Test DI13"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 13 - BAD");
			}
			//DI14
			if ((values[0] & 0b0010000000000000) >0)
			{
				Writelog("Test DI14 \t\t\t|OK|");
				Writeprotocol("Test DI14"," ","OK");
			}
			else
			{
				Writelog("Test DI14 \t\t\t|BAD|");
				Writeprotocol("Test DI14"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 14 - BAD");
			}
			//DI15
			if ((values[0] & 0b0100000000000000) == 0)
			{
				Writelog("Test DI15 \t\t\t|OK|");
				Writeprotocol("Test DI15"," ","OK");
			}
			else
			{
				Writelog("Test DI15 \t\t\t|BAD|");
				Writeprotocol("Test DI15"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 15 - BAD");
			}
			//DI16
			if ((values[0] & 0b1000000000000000) > 0)
			{
				Writelog("Test DI16 \t\t\t|OK|");
				Writeprotocol("Test DI16"," ","OK");
			}
			else
			{
				Writelog("Test DI16 \t\t\t|BAD|");
				Writeprotocol("Test DI16"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 16 - BAD");
			}
			
			MODBUSSLAVE.ReadFunction(2,37,TbLog,ref values);
			//1.rada
			//DI17
			if ((values[0] & 0b0000000000000001) == 0)
			{
				Writelog("Test DI17 \t\t\t|OK|");
				Writeprotocol("Test DI17"," ","OK");
			}
			else
			{
				Writelog("Test DI17 \t\t\t|BAD|");
				Writeprotocol("Test DI17"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 17 - BAD");
			}
			//DI18
			if ((values[0] & 0b0000000000000010) > 0)
			{
				Writelog("Test DI18 \t\t\t|OK|");
				Writeprotocol("Test DI18"," ","OK");
			}
			else
			{
				Writelog("Test DI18 \t\t\t|BAD|");
				Writeprotocol("Test DI18"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 18 - BAD");
			}
			//DI19
			if ((values[0] & 0b0000000000000100) == 0)
			{
				Writelog("Test DI19 \t\t\t|OK|");
				Writeprotocol("Test DI19"," ","OK");
			}
			else
			{
				Writelog("Test DI19 \t\t\t|BAD|");
				Writeprotocol("Test DI19"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 19 - BAD");
			}
			//DI20
			if ((values[0] & 0b0000000000001000) >0)
			{
				Writelog("Test DI20 \t\t\t|OK|");
				Writeprotocol("Test DI20"," ","OK");
			}
			else
			{
				Writelog("Test DI20 \t\t\t|BAD|");
				Writeprotocol("Test DI20"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 20 - BAD");
			}
			//DI21
			if ((values[0] & 0b0000000000010000) == 0)
			{
				Writelog("Test DI21 \t\t\t|OK|");
				Writeprotocol("Test DI21"," ","OK");
			}
			else
			{
				Writelog("Test DI21 \t\t\t|BAD|");
				Writeprotocol("Test DI21"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 21 - BAD");
			}
			//DI22
			if ((values[0] & 0b0000000000100000) >0)
			{
				Writelog("Test DI22 \t\t\t|OK|");
				Writeprotocol("Test DI22"," ","OK");
			}
			else
			{
				Writelog("Test DI22 \t\t\t|BAD|");
				Writeprotocol("Test DI22"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 22 - BAD");
			}
			//DI23
			if ((values[0] & 0b0000000001000000) == 0)
			{
				Writelog("Test DI23 \t\t\t|OK|");
				Writeprotocol("Test DI23"," ","OK");
			}
			else
			{
				Writelog("Test DI23 \t\t\t|BAD|");
				Writeprotocol("Test DI23"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 23 - BAD");
			}
			//DI24
			if ((values[0] & 0b0000000010000000) > 0)
			{
				Writelog("Test DI24 \t\t\t|OK|");
				Writeprotocol("Test DI24"," ","OK");
			}
			else
			{
				Writelog("Test DI24 \t\t\t|BAD|");
				Writeprotocol("Test DI24"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 24 - BAD");
			}
			
			//2.rada
			//DI25
			if ((values[0] & 0b0000000100000000) == 0)
			{
				Writelog("Test DI25 \t\t\t|OK|");
				Writeprotocol("Test DI25"," ","OK");
			}
			else
			{
				Writelog("Test DI25 \t\t\t|BAD|");
				Writeprotocol("Test DI25"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 25 - BAD");
			}
			//DI26
			if ((values[0] & 0b0000001000000000) > 0)
			{
				Writelog("Test DI26 \t\t\t|OK|");
				Writeprotocol("Test DI26"," ","OK");
			}
			else
			{
				Writelog("Test DI26 \t\t\t|BAD|");
				Writeprotocol("Test DI26"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 26 - BAD");
			}
			//DI27
			if ((values[0] & 0b0000010000000000) == 0)
			{
				Writelog("Test DI27 \t\t\t|OK|");
				Writeprotocol("Test DI27"," ","OK");
			}
			else
			{
				Writelog("Test DI27 \t\t|BAD|");
				Writeprotocol("Test DI27"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 27 - BAD");
			}
			//DI28
			if ((values[0] & 0b0000100000000000) >0)
			{
				Writelog("Test DI28 \t\t\t|OK|");
				Writeprotocol("Test DI28"," ","OK");
			}
			else
			{
				Writelog("Test DI28 \t\t\t|BAD|");
				Writeprotocol("Test DI28"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 28 - BAD");
			}
			//DI29
			if ((values[0] & 0b0001000000000000) == 0)
			{
				Writelog("Test DI29 \t\t\t|OK|");
				Writeprotocol("Test DI29"," ","OK");
			}
			else
			{
				Writelog("Test DI29 \t\t\t|BAD|");
				Writeprotocol("Test DI29"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 29 - BAD");
			}
			//DI30
			if ((values[0] & 0b0010000000000000) >0)
			{
				Writelog("Test DI30 \t\t\t|OK|");
				Writeprotocol("Test DI30"," ","OK");
			}
			else
			{
				Writelog("Test DI30 \t\t\t|BAD|");
				Writeprotocol("Test DI30"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 30 - BAD");
			}
			//DI31
			if ((values[0] & 0b0100000000000000) == 0)
			{
				Writelog("Test DI31 \t\t\t|OK|");
				Writeprotocol("Test DI31"," ","OK");
			}
			else
			{
				Writelog("Test DI31 \t\t\t|BAD|");
				Writeprotocol("Test DI31"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 31 - BAD");
			}
			//DI32
			if ((values[0] & 0b1000000000000000) > 0)
			{
				Writelog("Test DI32 \t\t\t|OK|");
				Writeprotocol("Test DI32"," ","OK");
			}
			else
			{
				Writelog("Test DI32 \t\t\t|BAD|");
				Writeprotocol("Test DI32"," ","BAD");
				node.BackColor = Color.Red;
				ShowError("TEST DI 32 - BAD");
			}
			
			// error is set only if ShowError ran, which also unchecked every later step. Yes
			// clears error, zeroes both output registers and repeats both phases. No jumps past
			// the re-check, so the remaining steps stay skipped.
			if (error) 
			{
				DialogResult result;
				// The default button is No, so pressing Enter does not repeat the test.
				result = MessageBox.Show("Chcete opakovat test DO-DI?\r\n Otevřete a zavřete víko fixtury a poté opakujte.","Opakovat?",System.Windows.Forms.MessageBoxButtons.YesNo,System.Windows.Forms.MessageBoxIcon.Information,System.Windows.Forms.MessageBoxDefaultButton.Button2);
				if(result== DialogResult.Yes)
				{
					error=false;
					MODBUSSLAVE.WriteFunction(2,24,0,TbLog);
					System.Threading.Thread.Sleep(1000);
					MODBUSSLAVE.WriteFunction(2,25,0,TbLog);
					System.Threading.Thread.Sleep(1000);
					goto again;
				}
				else goto konec;
			}
			// After a passing run, the AO test, U7b upload, max power, address and register-list
			// nodes are checked again, undoing ShowError's unchecking after a failed earlier
			// attempt. Node 18 (label) is not re-checked, so CreateLabel does not run after a
			// repeated DO–DI test.
			treeView1.Nodes[13].Checked = true;
			treeView1.Nodes[14].Checked = true;
			treeView1.Nodes[15].Checked = true;
			treeView1.Nodes[16].Checked = true;
			treeView1.Nodes[17].Checked = true;
			konec:
			node.Checked = false;
			// Outputs are zeroed on every exit path, pass or fail.
			MODBUSSLAVE.WriteFunction(2,24,0,TbLog);
			MODBUSSLAVE.WriteFunction(2,25,0,TbLog);
			
		}
		#endregion
		
		#region TestAO
		/// <summary>
		/// Writes 1636 and 2454 alternately to AO registers 26–33 of unit 2 and sets unit 3
		/// registers 9–10 to 0x2222. After 3 s it reads unit 3 registers 46–53, expecting 4000 and
		/// 6000 alternately (AO1 at 4 V, AO2 at 6 V, and so on), each within AO_mistake counts.
		/// </summary>
		void TestAO (TreeNode node)
		{
			// Even registers (26, 28, 30, 32) get 1636 and odd ones get 2454, matching the 4 V and
			// 6 V alternation checked below.
			MODBUSSLAVE.WriteFunction(2,26,1636,TbLog);
			MODBUSSLAVE.WriteFunction(2,27,2454,TbLog);
			MODBUSSLAVE.WriteFunction(2,28,1636,TbLog);
			MODBUSSLAVE.WriteFunction(2,29,2454,TbLog);
			MODBUSSLAVE.WriteFunction(2,30,1636,TbLog);
			MODBUSSLAVE.WriteFunction(2,31,2454,TbLog);
			MODBUSSLAVE.WriteFunction(2,32,1636,TbLog);
			MODBUSSLAVE.WriteFunction(2,33,2454,TbLog);
			
			// These writes go to unit 3, not unit 2. The AO1–AO8 readings also come back from unit
			// 3.
			MODBUSMASTER.WriteFunction(3,9,0x2222,TbLog);
			MODBUSMASTER.WriteFunction(3,10,0x2222,TbLog);
			System.Threading.Thread.Sleep(3000);
			// Example: AO1 reading 4120 gives Mistake 120 (pass) and 0.120 V; 3840 gives 160 and
			// fails.
			MODBUSMASTER.ReadFunction(3,46,TbLog,ref values);
			double Mistake = Math.Abs(values[0]-4000);
			double Deviation = values[0]-4000;
			Deviation = Deviation / 1000;
			String Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < AO_mistake & !MODBUSMASTER.readerror) 
			{ 
				Writelog("AO1 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("Test AO1 (4V)","dev: "+Dev+" V","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("AO1 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("Test AO1 (4V)","dev: "+Dev+" V","BAD");
				node.BackColor = Color.Red;
				ShowError("AO1 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			////////
			MODBUSMASTER.ReadFunction(3,47,TbLog,ref values);
			Mistake = Math.Abs(values[0]-6000);
			Deviation = values[0]-6000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < AO_mistake & !MODBUSMASTER.readerror) 
			{ 
				Writelog("AO2 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("Test AO2 (6V)","dev: "+Dev+" V","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("AO2 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("Test AO2 (6V)","dev: "+Dev+" V","BAD");
				node.BackColor = Color.Red;
				ShowError("AO2 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			////////
			MODBUSMASTER.ReadFunction(3,48,TbLog,ref values);
			Mistake = Math.Abs(values[0]-4000);
			Deviation = values[0]-4000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < AO_mistake & !MODBUSMASTER.readerror) 
			{ 
				Writelog("AO3 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("Test AO3 (4V)","dev: "+Dev+" V","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("AO3 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("Test AO3 (4V)","dev: "+Dev+" V","BAD");
				node.BackColor = Color.Red;
				ShowError("AO3 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			////////
			MODBUSMASTER.ReadFunction(3,49,TbLog,ref values);
			Mistake = Math.Abs(values[0]-6000);
			Deviation = values[0]-6000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < AO_mistake & !MODBUSMASTER.readerror) 
			{ 
				Writelog("AO4 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("Test AO4 (6V)","dev: "+Dev+" V","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("AO4 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("Test AO4 (6V)","dev: "+Dev+" V","BAD");
				node.BackColor = Color.Red;
				ShowError("AO4 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			////////
			MODBUSMASTER.ReadFunction(3,50,TbLog,ref values);
			Mistake = Math.Abs(values[0]-4000);
			Deviation = values[0]-4000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < AO_mistake & !MODBUSMASTER.readerror) 
			{ 
				Writelog("AO5 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("Test AO5 (4V)","dev: "+Dev+" V","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("AO5 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("Test AO5 (4V)","dev: "+Dev+" V","BAD");
				node.BackColor = Color.Red;
				ShowError("AO5 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			////////
			MODBUSMASTER.ReadFunction(3,51,TbLog,ref values);
			Mistake = Math.Abs(values[0]-6000);
			Deviation = values[0]-6000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < AO_mistake & !MODBUSMASTER.readerror) 
			{ 
				Writelog("AO6 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("Test AO6 (6V)","dev: "+Dev+" V","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("AO6 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("Test AO6 (6V)","dev: "+Dev+" V","BAD");
				node.BackColor = Color.Red;
				ShowError("AO6 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			////////
			MODBUSMASTER.ReadFunction(3,52,TbLog,ref values);
			Mistake = Math.Abs(values[0]-4000);
			Deviation = values[0]-4000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < AO_mistake & !MODBUSMASTER.readerror) 
			{ 
				Writelog("AO7 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("Test AO7 (4V)","dev: "+Dev+" V","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("AO7 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("Test AO7 (4V)","dev: "+Dev+" V","BAD");
				node.BackColor = Color.Red;
				ShowError("AO7 (4V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			////////
			MODBUSMASTER.ReadFunction(3,53,TbLog,ref values);
			Mistake = Math.Abs(values[0]-6000);
			Deviation = values[0]-6000;
			Deviation = Deviation / 1000;
			Dev = String.Format("{0:F3}",Deviation);
			if (Mistake < AO_mistake & !MODBUSMASTER.readerror) 
			{ 
				Writelog("AO8 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|OK|");
				Writeprotocol("Test AO8 (6V)","dev: "+Dev+" V","OK");
				node.BackColor = Color.LightGreen;
			}
			else
			{
				Writelog("AO8 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V\t|BAD|");
				Writeprotocol("Test AO8 (6V)","dev: "+Dev+" V","BAD");
				node.BackColor = Color.Red;
				ShowError("AO8 (6V)\tDev. pieces: "+Mistake.ToString()+"\tDevi. range: "+Dev+" V");
			}
			
			node.Checked = false;
		}
		#endregion
		
		
		#region SetAddress
		/// <summary>
		/// First makes sure the board has no address bound on the server, offering to release one.
		/// It then asks the server for the address that belongs to the order item and board. A
		/// "false" reply keeps the default and records ADDRESSid "0"; otherwise the value is
		/// written to unit 1 through MODBUSMASTER. CreateLabel later uses ADDRESSid and
		/// ADDRESSvalue.
		/// </summary>
		void SetAddress (TreeNode node)
		{
			datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps="+DPSmainserialnumber,"").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			// Field 4 other than "0" means an address is bound, and field 5 is shown as that
			// address. A reply with fewer than two lines or six fields throws
			// IndexOutOfRangeException, which nothing in this method catches.
			rozdelenaradka = datafromserver[1].Split(new Char[] {';'});
			if (rozdelenaradka[4] != "0")
			{
				DialogResult result;
				result = MessageBox.Show("DPS již obsahuje přiřazenou adresu: "+rozdelenaradka[5]+"\r\n Uvolnit adresu z DPS?","Uvolnit adresu z DPS?",System.Windows.Forms.MessageBoxButtons.YesNo);
				if(result== DialogResult.Yes)
				{
					datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps="+DPSmainserialnumber,"").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
					rozdelenaradka = datafromserver[0].Split(new Char[] {';'});
					
					Writelog("midam_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps="+DPSmainserialnumber);
					Writelog(datafromserver[0]);
					
					// A case-insensitive "ok" in the first field counts as released. Either way,
					// execution continues to fetch the new address.
					if(rozdelenaradka[0].ToLower().Contains("ok"))
					{
						Writelog("Smazání přiřazené adresy: "+rozdelenaradka[0]);
						node.BackColor = Color.LightGray;
					}
					else
					{
						Writelog("Smazání přiřazené adresy neproběhlo. "+rozdelenaradka[0]);
						ShowError("Smazání přiřazené adresy neproběhlo.\r\n"+rozdelenaradka[0]);
					}
				}
				else
				{
					// Declining leaves the bound address in place and jumps to dalsi, skipping the
					// write; ShowError marks the board as failed.
					ShowError("DPS již obsahuje přiřazenou adresu!"+rozdelenaradka[5]);
					goto dalsi;
				}
			}
			datafromserver = SERVER.SEND("midam_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky="+FormStart.polozkaobjednavkyID+"&vyrobni_cislo_dps="+DPSmainserialnumber,"").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			rozdelenaradka = datafromserver[0].Split(new Char[] {';'});
			if (rozdelenaradka[0] == "false")
			{
				ADDRESSid = "0";
				ADDRESSvalue = "default";
				Writelog("Set address: default");
				node.BackColor = Color.LightGray;
			}
			else
			{
				rozdelenaradka = datafromserver[1].Split(new Char[] {';'});
				ADDRESSid = rozdelenaradka[0];
				ADDRESSvalue = rozdelenaradka[1];
				MODBUSMASTER.MaskWriteFunction(1,3,0b0000000000000001,1,TbLog);
				System.Threading.Thread.Sleep(1000);
				UInt16 address = Convert.ToUInt16(ADDRESSvalue);
				MODBUSMASTER.MaskWriteFunction(1,4,0b0000000011111111,address,TbLog);
				System.Threading.Thread.Sleep(1000);
				Writelog("Now set address: "+ADDRESSvalue+" "+rozdelenaradka[2]);
				Writeprotocol("ADDRESS","Set address: "+ADDRESSvalue+" "+rozdelenaradka[2],"OK");
				node.BackColor = Color.LightGreen;
			}
			dalsi:
			node.Checked = false;
		}
		#endregion
		
		#region SetRegisterList
		/// <summary>
		/// Downloads the parameter list for the order item as "register;value" lines and writes
		/// each value with WriteFunction to unit 1 on MODBUSSLAVE, adding 1 to every listed
		/// register number. Example: the line "10;500" writes 500 to register 11. A conversion
		/// failure or short line throws, and the catch reports one "Setting register!" error
		/// through ShowError; writes made before the exception stay in place.
		/// </summary>
		void SetRegisterList (TreeNode node)
		{
			UInt16 register =0, value=0;
			Writelog ("Set parametr file... ");
			try {
				// A first line of "false" means there is no parameter list. It is only noted in
				// the log and protocol and is not treated as a failure.
				datafromserver = SERVER.SEND("midam_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky="+FormStart.polozkaobjednavkyID,"").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
				if (datafromserver[0] == "false") 
				{
					Writelog("Parametrization not set.");
					Writeprotocol("PARAM","parametrization not set","");
				}
				else
				{
					node.BackColor = Color.LightGreen;
					// Every line, including a possible trailing empty one, goes through the split
					// and conversions.
					for (UInt16 i = 0; i < datafromserver.Length; i++)
					{
						String[] rozdeleno = datafromserver[i].Split(new Char[] {';'});
						// The register is parsed as Int16 first, so numbers above 32767 throw; -1
						// plus 1 gives register 0.
						register = Convert.ToUInt16(Convert.ToInt16(rozdeleno[0])+1);
						value = Convert.ToUInt16(rozdeleno[1]);
						MODBUSSLAVE.WriteFunction(1,register,value,TbLog);
						// After each write, MODBUSMASTER.writeerror is checked. A failing entry is
						// logged and passed to ShowError, and the loop goes on with the next line.
						if (MODBUSMASTER.writeerror)
						{
							Writelog("Setting register: "+register.ToString()+" : "+rozdeleno[1]+" (dec) \t\t|BAD|");
							Writeprotocol("PARAM","parametrization setting error "+register.ToString()+" : "+rozdeleno[1]+" (dec)","ERROR");
							node.BackColor = Color.Red;
							ShowError("Setting register: "+register.ToString()+" : "+rozdeleno[1]+" (dec)|BAD|");
						}
						else 
						{
							Writelog("Setting register: "+register.ToString()+" : "+rozdeleno[1]+" (dec) \t\t|OK|");
							Writeprotocol("PARAM","parametrization setting error "+register.ToString()+" : "+rozdeleno[1]+" (dec)","OK");
						}
					}
					// After the loop, bit 0 of register 3 on unit 1 is set through MODBUSMASTER,
					// the same bit SetAddress sets. The last register/value pair is then written
					// once more, and this is logged as the EEPROM write.
					MODBUSMASTER.MaskWriteFunction(1,3,0x0001,1,TbLog);
					MODBUSSLAVE.WriteFunction(1,register,value,TbLog);
					Writelog("Write to eeprom:  \t\t\t|OK|");
					
					Writeprotocol("EEPROM","Eeprom setting ","OK");
				}
			} catch {
				ShowError("Setting register!");
			}
			treeView1.Refresh();
		}
		#endregion
		
		#region EndTest
		/// <summary>
		/// Uploads protocol and log with the error flag, writes 0 to register 24, emails the log on
		/// failure and tells the operator to remove the board. On failure the prompt is red; on
		/// success bits 8–11 of register 29 are pulsed twice first. It then polls bit 15 of
		/// register 37 every 500 ms until it clears, with no timeout, so Test reaches the label
		/// step only after the board is out.
		/// </summary>
		void EndTest ()
		{
			// Protocol and log go up as two separate uploads, each tagged with this board's error
			// flag.
			SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber,"protocol",TbProtokol.Text,error);
			SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber,"log",TbLog.Text,error);
			
			//pusti des z modbusu
			MODBUSMASTER.WriteFunction(3,24,0,TbLog);
			System.Threading.Thread.Sleep(500);
			FormWhatDoNext whatToDo;
			try 
			{

				// An exception from the email call is caught and shown in a MessageBox, so the
				// removal prompt still follows.
				if (error==true) { email.SEND(this.Name,TbLog.Text); }

				Writelog("Odeberte desku... ");
			}
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message);
			}
			if (error)
			{
				whatToDo = new FormWhatDoNext("Odeberte špatnou DPS.","","","","",Color.LightGray,Color.LightGray,Color.LightGray,Color.Salmon, Color.Salmon,"");
				whatToDo.Show();
			}
			else{
				// 0x0F00 on and off twice in 100 ms steps. ShowError pulses the same bits three
				// times at 200 ms.
				MODBUSMASTER.WriteFunction(3,29,0b0000111100000000,TbLog);
				System.Threading.Thread.Sleep(100);
				MODBUSMASTER.WriteFunction(3,29,0,TbLog);
				System.Threading.Thread.Sleep(100);
				MODBUSMASTER.WriteFunction(3,29,0b0000111100000000,TbLog);
				System.Threading.Thread.Sleep(100);
				MODBUSMASTER.WriteFunction(3,29,0,TbLog);
				
				whatToDo = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury a sundejte jumper.","","","","",Color.LightGray,Color.LightGray,Color.LightGray,Color.Salmon, Color.LightGreen,"");
				whatToDo.Show();
			}
			// One read before the loop: if bit 15 is already clear, the prompt closes at once.
			MODBUSMASTER.ReadFunction(3,37,TbLog,ref values);
			while ((values[0] & 0b1000000000000000) >0)
			{
				MODBUSMASTER.ReadFunction(3,37,TbLog,ref values);
				Application.DoEvents();
				System.Threading.Thread.Sleep(500);
			}
			whatToDo.Close();
			
		}
		#endregion
		
		#region CreateLabel
		/// <summary>
		/// Registers the uploaded firmware, address, fixture and operator for the board on the
		/// server. Only the reply "OK;&lt;serial&gt;" counts as success, after which the operator
		/// may print a label through SERVER.Print with ten text fields. Any other reply is shown
		/// and written to the protocol without setting error.
		/// </summary>
		void CreateLabel (string idvyrobku, TreeNode node)
		{
			if (!error)
			{
				// FWID ends with a comma from UploadChip, which is removed here. For example, ids
				// "12" and "34" give "12,34," and are sent as "12,34"; an empty FWID is sent
				// empty.
				datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps="+DPSmainserialnumber+"&id_polozky_objednavky="+FormStart.polozkaobjednavkyID+"&id_adresace="+ADDRESSid+"&id_fixtury="+findsetting.FindValueOf("Kazeta")+"&id_zamestnance="+FormStart.UzivatelID+"&id_firmwaru="+(FWID.Length > 0 ? FWID.Remove(FWID.Length -1,1) : FWID) ,"").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
				// An exact match is required: for serial 012345 the first line must be
				// "OK;012345".
				if (datafromserver[0] == "OK;"+DPSmainserialnumber)
				{
					Writeprotocol("STA","The board was successfully programmed, tested and registered","OK");
					DialogResult result;
					result = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n","Vytisknout štítek?",System.Windows.Forms.MessageBoxButtons.YesNo,System.Windows.Forms.MessageBoxIcon.Information,System.Windows.Forms.MessageBoxDefaultButton.Button2);
					if(result== DialogResult.Yes)
					{
						// Label fields in SERVER.Print's argument order: fixture name; product id
						// and address; board name, serial and firmware names; operator; time; the
						// serial twice; "TESTED"; "1"; printer name.
						string mng1 = "Otestovano na: "+FormStart.kazetaNAME;
						string mng2 = "PN: "+FormStart.moduleID+" ADR: "+ADDRESSvalue;
						// FWNAME keeps its trailing comma. Two fixed path prefixes are stripped so
						// only the shorter firmware names reach the label.
						string mng3 = DPSname+"  SN: "+DPSmainserialnumber+" FW: "+FWNAME.Replace(@"L:\WORK-Elektro\ISO\FW\","").Replace(@"VYROBA\","");
						string mng4 = FormStart.uzivatelJmeno;
						string mng5 = DateTime.Now.ToString();
						string mng6 = DPSmainserialnumber;
						string mng7 = DPSmainserialnumber;
						string mng8 = "TESTED";
						string mng9 = "1";
						string mng10 = FormStart.printerNAME;
						SERVER.Print(mng1,mng2,mng3,mng4,mng5,mng6,mng7,mng8,mng9,mng10);
						node.BackColor = Color.LightGreen;
					}
					else
					{
						node.BackColor = Color.LightGray;
					}
				}
				else
				{
					MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n"+datafromserver[0],"Pozor",MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
					Writeprotocol("FW","FW assigment \r\n"+datafromserver[0],"ERROR");
				}
			}
			
		}
		#endregion
		
		#region ShowError()
		/// <summary>
		/// Central failure handler that acts only while error is false. It pulses bits 8–11 of
		/// register 29 three times, offers print, don't print or show defects, writes the protocol
		/// line, unchecks every tree node and sets error. Later calls in the same run return at
		/// once, so only the first failure is shown, and Test skips every step reached after it.
		/// </summary>
		void ShowError (String chyba)
		{
			
			if (!error)
			{
				MODBUSMASTER.WriteFunction(3,29,0b0000111100000000,TbLog);
				System.Threading.Thread.Sleep(200);
				MODBUSMASTER.WriteFunction(3,29,0,TbLog);
				System.Threading.Thread.Sleep(200);
				MODBUSMASTER.WriteFunction(3,29,0b0000111100000000,TbLog);
				System.Threading.Thread.Sleep(200);
				MODBUSMASTER.WriteFunction(3,29,0,TbLog);
				System.Threading.Thread.Sleep(200);
				MODBUSMASTER.WriteFunction(3,29,0b0000111100000000,TbLog);
				System.Threading.Thread.Sleep(200);
				MODBUSMASTER.WriteFunction(3,29,0,TbLog);
				
				FormWhatDoNext whatToDo = new FormWhatDoNext(
					chyba+"\r\nChcete vytisknout označovací štítek?\r\n","Vytisknout","","Netisknout","Zobrazit soubor závad",
					Color.LightGray,Color.LightGray,Color.LightGray,Color.LightGray,Color.Salmon,"");
				whatToDo.ShowDialog();
				// Answer 1 prints an error label. The message is padded to 130 characters and
				// split into lines of 60 and 70. Example: a 40-character message gives line two
				// with 40 characters plus 20 spaces and a blank line three, while a 150-character
				// message loses its last 20 characters. Answers 2 and 3 print nothing; 4 opens the
				// defect list.
				switch (FormStart.returnvalue)
				{
					case 1:
						chyba = chyba.PadRight(130,' ');
						string mng1 = "ERROR: ";
						string mng2 = chyba.Substring(0,60);
						string mng3 = chyba.Substring(60,70);
						string mng4 = FormStart.uzivatelJmeno;
						string mng5 = DateTime.Now.ToString();
						string mng6 = DPSmainserialnumber;
						string mng7 = DPSmainserialnumber;
						string mng8 = "ERROR";
						string mng9 = "1";
						string mng10 = FormStart.printerNAME;
						PrintLabelviamng pdd = new PrintLabelviamng();
						pdd.Print(mng1,mng2,mng3,mng4,mng5,mng6,mng7,mng8,mng9,mng10);
						break;
					case 2:
						
						break;
					case 3:
						break;
					case 4:
						AT.FormShowDefects form = new AT.FormShowDefects();
						form.ShowDialog();
						break;
				}
				
				// After answer 1, chyba is already padded to 130 characters, so this protocol line
				// carries trailing spaces.
				Writeprotocol("TEST"," ERROR: "+chyba,"");
				// Unchecking every node is what stops the rest of Test; the step already running
				// still finishes its own sequence.
				foreach (TreeNode n in treeView1.Nodes)
				{
					n.Checked = false;
				}
				error=true;
			}
		}
		#endregion
		
		#region FindFWs()
		//nalezne jmeno fingeru a cestu kde jsou ulozeny sw
		void FindFWs(string moduleid)
		{
			datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku="+moduleid+"&type=fw","").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			datafromserver[0]="";
			Int32 i = 0;
			// The row count comes from the non-empty lines, the same lines the loop fills, so i
			// never runs past the array.
			FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length,4];
			foreach (string line in datafromserver)
			{
				if (line!="")
				{
					rozdelenaradka = line.Split(new Char[] {';'});

					FormStart.FW[i,0]=rozdelenaradka[4];
					FormStart.FW[i,1]=rozdelenaradka[3];
					FormStart.FW[i,2]=rozdelenaradka[2].Replace("/","\\");
					FormStart.FW[i,3]=rozdelenaradka[0];
					DPSname = rozdelenaradka[6];
					DPSID = rozdelenaradka[5];
					
					i++;
				}
			}
		}
		/// <summary>
		/// Asks for product parameter 69. Any reply without "error" becomes TESTFW, with doubled
		/// backslashes collapsed, and true is returned; otherwise TESTFW is emptied and false is
		/// returned.
		/// </summary>
		bool FindTestFWs()
		{
			datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id="+FormStart.moduleID+"&id_param=69","").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			string testfixture = datafromserver[0].Replace("\\\\","\\");
			if (!testfixture.Contains("error")) 
			{
				TESTFW = testfixture;
				return true;
			}
			else 
			{
				TESTFW ="";
				
				return false;
			}
		}
		#endregion
		
		#region Upload do cipu
		/// <summary>
		/// Searches FormStart.FW for a row whose processor field contains a type name from
		/// FormStart.PROCESORTYPE and whose first field contains oznaceninaDPS. It then calls the
		/// upload method named in PROCESORTYPE[t,1] by reflection, passing the chip label. Before
		/// uploading it asks the server whether the scanned board may be programmed; when qrcode is
		/// empty or null, the check and the upload are both skipped. The first successful upload
		/// returns, and a failed one reports through ShowError while the search moves on to later
		/// rows.
		/// </summary>
		void UploadChip(string oznaceninaDPS, TreeNode node)
		{

			// Nested search over every FW row and every processor type, so several rows can match
			// when the texts overlap.
			for (Int32 i=0;i < FormStart.FW.GetLength(0); i++)
			{
				for (Int32 typeprocesoru=0; typeprocesoru < FormStart.PROCESORTYPE.GetLength(0); typeprocesoru++)
				{
					
					if (FormStart.FW[i,1].Contains(FormStart.PROCESORTYPE[typeprocesoru,0]))	//vybere procedurou, ktera se ma spustit pro
						
					{
						
						if ( FormStart.FW[i,0].ToString().Contains(oznaceninaDPS))	//vybere FW pro ktery cip
						{
							
							string replaceMethod = FormStart.PROCESORTYPE[typeprocesoru,1];
							// An empty method name ends the search with a warning box, without
							// ShowError, so error is left unchanged.
							if (replaceMethod=="")
							{
								MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.","POZOR",MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1);
								return;
							}
							//QRCODE - OVERENI PROGRAMOVATELNOSTI DESKY!
							if (FormStart.qrcode != "" & FormStart.qrcode != null)
							{
								// The check sends the scanned code, the operator and DPSID from
								// FindFWs.
								datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps="+FormStart.qrcode+"&id_zamestnance="+FormStart.UzivatelID+"&id_osazene_desky="+DPSID,"").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
								Writelog("Je dps volná k programování ? "+datafromserver[0]+"OK");
								// Replies containing error;1, error;4 or error;5 stop via
								// ShowError. error;2 and error;3 ask whether to release the board
								// and upload after a successful release. Any other "error;" reply
								// calls ShowError and leaves the inner loop, and a reply without
								// "error;" goes straight on to the upload.
								if (datafromserver[0].Contains("error;1"))  //nemuze se programovat, protoze je zmrzla - je nutne vratit nejprve zpatky
								{
									ShowError(datafromserver[0].Replace("error;","")+"\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
									return;
								}
								if (datafromserver[0].Contains("error;2"))   //nemuze se programovat, protoze je zmrzla - je nutne vratit nejprve zpatky
								{
									DialogResult result;
									result = MessageBox.Show(datafromserver[0].Replace("error;","")+"\r\n Chcete uvolnit desku pro nahrání nového FW?","Uvolnit desku?",System.Windows.Forms.MessageBoxButtons.YesNo);
									if(result== DialogResult.Yes)
									{
										string[] uvolneni = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps="+FormStart.qrcode+"&id_zamestnance="+FormStart.UzivatelID,"").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
										Writelog("Je dps volná k programování ? "+datafromserver[0]+"OK");
										// Release success is judged only by "OK" in the first
										// reply line.
										if (uvolneni[0].Contains("OK") & uvolneni[0]!= null) 
										{
											goto btest;
										}
										else
										{
											ShowError("Desku nebylo možné uvolnit k programování!\r\n"+uvolneni[0]);
											return;
										}
									}
									else
									{
										ShowError(datafromserver[0].Replace("error;",""));
										return;
									}
								}
								if (datafromserver[0].Contains("error;3"))  //dps se k osazene desce nehodi chybny typ desky - je nutne vratit nejprve zpatky
								{
									DialogResult result;
									result = MessageBox.Show(datafromserver[0].Replace("error;","")+"\r\n Chcete uvolnit desku pro nahrání nového FW?","Uvolnit desku?",System.Windows.Forms.MessageBoxButtons.YesNo);
									if(result== DialogResult.Yes)
									{
										string[] uvolneni = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps="+FormStart.qrcode+"&id_zamestnance="+FormStart.UzivatelID,"").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
										Writeprotocol("DPS","Uvolnit DPS k programování ? "+datafromserver[0].Replace("error;",""),"ERROR");
										if (uvolneni[0].Contains("OK")) 
										{
											goto btest;
										}
										else
										{
											ShowError("Desku nebylo možné uvolnit k programování!\r\n"+uvolneni[0]);
											return;
										}
									}
									else
									{
										ShowError(datafromserver[0].Replace("error;",""));
										return;
									}
								}
								if (datafromserver[0].Contains("error;4"))  //nemuze se programovat, protoze je zmrzla - je nutne vratit nejprve zpatky
								{
									ShowError(datafromserver[0].Replace("error;","")+"\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
									return;
								}
								if (datafromserver[0].Contains("error;5"))  //v poslednim kroku zapisuje nove desce FW
								{
									ShowError(datafromserver[0].Replace("error;","")+"\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
									return;
								}
								if (datafromserver[0].Contains("error;"))  //jina chyba 
								{
									ShowError(datafromserver[0].Replace("error;",""));
									// break ends the processor-type loop only; the outer loop
									// keeps scanning the remaining firmware rows.
									break;
								}
								if (datafromserver[0]=="OK;"+FormStart.qrcode)
								{
								}
								btest:
								Type thisType= this.GetType();
								// GetMethod(string) finds public members only, so a method named
								// in the processor table must be a public instance method of this
								// form that takes one string and returns Int32, like UploadSILAB
								// and UploadSTlink. The unboxing cast throws for any other return
								// type, and a name with no match leaves theMethod null so Invoke
								// throws.
								System.Reflection.MethodInfo theMethod = thisType.GetMethod(replaceMethod);
								int nahrano = (int) theMethod.Invoke(this,new object[] { oznaceninaDPS });
								
								// A return of 1 counts as uploaded. The id and path are each
								// appended with a trailing comma, which CreateLabel later trims
								// from FWID.
								if (nahrano ==1)
								{
									Writeprotocol("FW",FormStart.FW[i,2].ToString(),"OK");
									FWID = FWID +FormStart.FW[i,3]+",";
									FWNAME = FWNAME+FormStart.FW[i,2]+",";
									node.BackColor= Color.LightGreen;
									node.Checked=false;
									return;
								}
								else 
								{
									Writeprotocol("FW","FW not uploaded to PCB."+DPSmainserialnumber,"ERROR");
									node.BackColor= Color.Red;
									node.Checked=false;
									ShowError("FW nelze nahrát do DPS"+DPSmainserialnumber); 
								}
							}
						}
					}
				}
			}
		}
			//SILAB
		public Int32 UploadSILAB(string oznaceniprocesoru)
		{
			//odesle command do usb debug adapteru, spusti se exe fce
			
			Int32 nahrano = 2;
			// Retry counter. k is incremented at the further label before each attempt, and a
			// retry happens while k < nahrano+1, so there are at most three attempts (k = 1, 2, 3)
			// with 3 s between them. Success returns 1 at once.
			Int32 k=0;
			
			further: //navesti pro opakovanou fci
				k++;
			// Each attempt looks up the firmware for the processor label, copies lastfirmware into
			// the local temp folder and runs the upload against the adapter named by the SilabUSB
			// setting; exit code 0 means success.
			SILAB usbpguster = new SILAB();
			usbpguster.FoundFW(oznaceniprocesoru);
			Writelog("lastFW "+usbpguster.lastfirmware);
			// Copy overwrites a same-named file in the temp folder and throws if the source is
			// missing, which is not caught here. A 2 s pause follows.
			System.IO.File.Copy(usbpguster.lastfirmware, @"C:\Pracovni\AT\Tempfiles\"+Path.GetFileName(usbpguster.lastfirmware), true);
			System.Threading.Thread.Sleep(2000);
			Writelog("Copy - "+@"C:\Pracovni\AT\Tempfiles\"+Path.GetFileName(usbpguster.lastfirmware));
			usbpguster.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\"+Path.GetFileName(usbpguster.lastfirmware) );
			if (usbpguster.exitcode==0)
			{
				Writelog("Upload processor "+oznaceniprocesoru+" - Exitcode: "+usbpguster.exitcode+" - OK");
				Writeprotocol("FW","Upload processor: "+oznaceniprocesoru,"OK");
				return 1;
			}
			else
			{
				if (k < (nahrano+1))
				{
					System.Threading.Thread.Sleep(3000);
					goto further; //pokud nemuze zapsat zkusi znovu
				}
			}
			// After the last failed attempt, codes 1–20 are turned into a readable ShowError
			// message. Any other code gets no ShowError, and 0 is returned in every case.
			Writelog("Nahrání procesoru: "+oznaceniprocesoru+" - Exitcode: "+usbpguster.exitcode+" - ERROR!");
			Writeprotocol("FW","Nahrání procesoru: "+oznaceniprocesoru,"ERROR");
			
			if (usbpguster.exitcode == 0)
			{
				ShowError("Chyba programování SILAB: No Errors");
			}
			else if (usbpguster.exitcode == 1)
			{
				ShowError("Chyba programování SILAB: File name or path Error");
			}
			else if (usbpguster.exitcode == 2)
			{
				ShowError("Chyba programování SILAB: Com Port Error");
			}
			else if (usbpguster.exitcode == 3)
			{
				ShowError("Chyba programování SILAB: Download Sequence Error");
			}
			else if (usbpguster.exitcode == 4)
			{
				ShowError("Chyba programování SILAB: Reset Sequence Error");
			}
			else if (usbpguster.exitcode == 5)
			{
				ShowError("Chyba programování SILAB: Device Erase Error");
			}
			else if (usbpguster.exitcode == 6)
			{
				ShowError("Chyba programování SILAB: Set Run Mode Error");
			}
			else if (usbpguster.exitcode == 7)
			{
				ShowError("Chyba programování SILAB: Error Closing COM Port");
			}
			else if (usbpguster.exitcode == 8)
			{
				ShowError("Chyba programování SILAB: Invalid command line options");
			}
			else if (usbpguster.exitcode == 9)
			{
				ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)");
			}
			else if (usbpguster.exitcode == 10)
			{
				ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)");
			}
			else if (usbpguster.exitcode == 11)
			{
				ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found");
			}
			else if (usbpguster.exitcode == 12)
			{
				ShowError("Chyba programování SILAB: USB Debug Adapter Error");
			}
			else if (usbpguster.exitcode == 13)
			{
				ShowError("Chyba programování SILAB: ConnectUSB Command Failed");
			}
			else if (usbpguster.exitcode == 14)
			{
				ShowError("Chyba programování SILAB: Connect comand failed");
			}
			else if (usbpguster.exitcode == 15)
			{
				ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect");
			}
			else if (usbpguster.exitcode == 16)
			{
				ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB");
			}
			else if (usbpguster.exitcode == 17)
			{
				ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices");
			}
			else if (usbpguster.exitcode == 18)
			{
				ShowError("Chyba programování SILAB: USB debug adapter out of range");
			}
			else if (usbpguster.exitcode == 19)
			{
				ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number");
			}
			else if (usbpguster.exitcode == 20)
			{
				ShowError("Chyba programování SILAB: Verification error");
			}
			return 0;
		}
		//ST
		public Int32 UploadSTlink(string oznaceniprocesoru) //spusti program st link utility a odesle prikaz
		{
			// Single attempt: copies the firmware found for the label into the temp folder and
			// runs STLINK's command with the fixed option strings. It returns 1 on exit code 0 and
			// otherwise 0 without calling ShowError, leaving the report to UploadChip.
			Writelog("Spuštení Upload ST link fce.");
			STLINK stlink = new STLINK();
			stlink.FoundFW(oznaceniprocesoru);
			Writelog("Nalezený FW: "+stlink.lastfirmware);
			string path = Path.GetDirectoryName(stlink.lastfirmware);
			Writelog("nakopírování dat do TEMP");
			System.IO.File.Copy(stlink.lastfirmware, @"C:\Pracovni\AT\Tempfiles\"+Path.GetFileName(stlink.lastfirmware), true);
			
			Writelog("Spuštení CMD ST link fce.");
			stlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\"+Path.GetFileName(stlink.lastfirmware),"-c SWD UR -P","0x08000000 -OB IWDG_SW=0 -Rst");
			if (stlink.exitcode==0)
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
		
		public Int32 UploadSTlinkTestFW(string testFW) //spusti program st link utility a odesle prikaz
		{
			// Same command with the file from TESTFW instead of a looked-up firmware. Test does
			// not use the return value, so a failure appears only in the log.
			Writelog("Spuštení Upload ST link fce.");
			STLINK stlink = new STLINK();
			string path = Path.GetDirectoryName(testFW);
			Writelog("Nalezený testovací FW "+testFW);
			Writelog("nakopírování dat do TEMP");
			System.IO.File.Copy(testFW, @"C:\Pracovni\AT\Tempfiles\"+Path.GetFileName(testFW), true);

			Writelog("Spuštení CMD ST link fce.");
			stlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\"+Path.GetFileName(testFW),"-c SWD UR -P","0x08000000 -OB IWDG_SW=0 -Rst");

			if (stlink.exitcode==0)
			{
				Writelog("Processor ST upload test FW OK.");
				return 1;
			}
			else
			{
				Writelog("Processor ST upload test FW");
				return 0;
			}
		}
		#endregion
		
		#region Pri startu zobrazi okno s QR kodem nacitani vyrobku
		/// <summary>
		/// Runs the whole operator loop inside the Load event. All testing happens on this call
		/// stack, and the form closes from within it for dialog answers 2 and 3.
		/// </summary>
		void Form_Load(object sender, EventArgs e)
		{
			Start();
		}
		#endregion
		
		#region Zavreni formu
		void Form_Closed(object sender, FormClosedEventArgs e)
		{
			// Closes both serial ports when the form closes, including the close requested from
			// inside Start.
			MODBUSMASTER.Close();
			MODBUSSLAVE.Close();
			
			
		}
		#endregion

		#region Spusti power source a zapne vystup
		
		/// <summary>
		/// Connects to the supply at the address from settings on TCP port 5555 and checks the
		/// *IDN? reply for the expected model. It then sets CH1 to 24 V with a 1 A limit, switches
		/// the output on and waits 2 s. On any other reply it only warns, and Start continues
		/// without these settings.
		/// </summary>
		void StartTestRigol()
		{
			
			RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"),5555);
			System.Threading.Thread.Sleep(100);
			RIGOLDP832A.writeLine("*IDN?");
			// Substring match on the identification reply; only a matching reply configures and
			// enables CH1.
			if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
			{
				RIGOLDP832A.writeLine(":INST CH1");System.Threading.Thread.Sleep(100);
				RIGOLDP832A.writeLine(":CURR 1");System.Threading.Thread.Sleep(100);
				RIGOLDP832A.writeLine(":VOLT 24");System.Threading.Thread.Sleep(100);
				RIGOLDP832A.writeLine(":OUTP CH1,ON");System.Threading.Thread.Sleep(2000);
			}
			else 
			{
				Writelog("Power source RigolDP832 not connected!");
				MessageBox.Show("Power source RigolDP832 not connected!");
			}
		}
		#endregion
		
		#region obrazky

		/// <summary>
		/// Click handler that opens a PictureBox's ImageLocation with the shell's default program.
		/// Senders that are not a PictureBox are ignored.
		/// </summary>
		void OpenPictures(object sender, System.EventArgs e)
		{
			System.Windows.Forms.PictureBox appName_picture = sender as System.Windows.Forms.PictureBox;
			if(appName_picture != null)
			{
				System.Diagnostics.Process.Start(appName_picture.ImageLocation);
			}
			
		}
		#endregion
		#region TEXTBOX Logy
		delegate void BarCodeEnd();
		
		/// <summary>
		/// Appends a timestamped line to TbLog and pumps messages, so the log updates during long
		/// blocking steps. TbLog's text is what EndTest uploads and emails.
		/// </summary>
		private void Writelog(string message)
		{
			TbLog.Refresh();
			// The timestamp uses DateTime.Now in the current culture's format.
			TbLog.AppendText(DateTime.Now.ToString()+": "+message+"\r\n");
			Application.DoEvents();
			TbLog.Refresh();
			
		}
		/// <summary>
		/// Joins "fce: message", pads it with spaces to 60 characters and appends "|Status|" after
		/// a timestamp, so the status column lines up in the Courier New TbProtokol. Example: "FW:
		/// x.hex" (9 characters) gets 51 spaces, while text longer than 60 characters gets none and
		/// pushes the column right.
		/// </summary>
		private void Writeprotocol(string fce, string message, string Status)
		{
			TbLog.Refresh();
			string lenghtmessage = fce+": "+message;
			int i = 60 - lenghtmessage.Length;
			string prid = lenghtmessage;
			for (int u=0;u<i;u++)
			{
				prid = prid + " ";
			}

			TbProtokol.AppendText(DateTime.Now.ToString()+" "+prid+"|"+Status+"|"+"\r\n");
			Application.DoEvents();

		}
		#endregion
		
		void TbLog_Click(object sender, EventArgs e)
		{
			// Clicking the log moves the lower splitter to 700 pixels, widening the log; clicking
			// the protocol moves it to 100, widening the protocol.
			splitContainer6.SplitterDistance = 700;
			this.Refresh();
		}
		
		void TbProtokol_Click(object sender, EventArgs e)
		{
			splitContainer6.SplitterDistance = 100;
			this.Refresh();
		}
		
	}
}
