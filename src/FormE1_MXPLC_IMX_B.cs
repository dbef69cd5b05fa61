/*
 * Runs a production test cycle for a unit assembled from three scanned boards. Start loops once
 * per unit: it resets the log and protocol, connects the SCPI power supply, reads three serial
 * numbers through QR dialogs and calls Test. Test checks the boards against server data, then runs
 * steps gated by the checked state of treeView1's nodes, in index order. The shared error flag
 * gathers failures; the ShowError overloads set it and uncheck every node, so the remaining steps
 * are skipped. Test then sends the protocol and log to the server under each serial number,
 * switches the supply off and asks whether to continue.
 */
using MinimalisticTelnet;
using scpioverlan;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
	public class FormE1_MXPLC_IMX_B : Form
	{
		/// <summary>
		/// Looks up configuration values by key: supply address and port, module IP, and the names
		/// of the four PC serial ports.
		/// </summary>
		private FindSettings findsetting = new FindSettings();

		private SendEmail email = new SendEmail();

		private FindPicture findpic = new FindPicture();

		/// <summary>
		/// Replaced by every OpenTelnet call. Writetelnet and Readtelnet use whichever connection
		/// was opened last, so OpenTelnet must run before them.
		/// </summary>
		private TelnetConnection telnet;

		private SendDataToServer SERVER = new SendDataToServer();

		/// <summary>
		/// SCPI client for the bench supply whose channel 1 powers the unit. Each cycle connects it
		/// twice: in Start with the configured port, then in StartTestRigol with port 5555.
		/// </summary>
		private LANSCPI RIGOLDP832A = new LANSCPI();

		/// <summary>
		/// Shared failure flag for the current unit. Several steps save it on entry and OR the
		/// saved value back on exit, so a reset inside a step cannot clear an earlier failure.
		/// </summary>
		private bool error;

		/// <summary>
		/// FTP and telnet target. It stays empty until SetmoduleIP succeeds or FinalTest assigns it
		/// from settings.
		/// </summary>
		private string moduleip = "";

		private double minpower = 0.0;

		private string mac = "";

		/// <summary>
		/// Port number returned by the last testcom call; testKomunikace compares it with the
		/// expected port.
		/// </summary>
		private int com1;

		/// <summary>
		/// One SerialPort reused by testcom for each PC port in turn. testcom closes it before
		/// reconfiguring it.
		/// </summary>
		private SerialPort test = new SerialPort();

		/// <summary>
		/// Scanned serial numbers of the three boards. Start treats null, "" and "000000" as not
		/// scanned.
		/// </summary>
		private string DPSmainserialnumber;

		private string DPSplcserialnumber;

		private string DPSledserialnumber;

		/// <summary>
		/// Lines of the last server reply. It is overwritten by UploadTestFiles, UploadFinalFiles
		/// and zjistiMac.
		/// </summary>
		private string[] datafromserver;

		private string[] rozdelenaradka;

		/// <summary>
		/// FTPGetFileList writes the module's directory listing here, and DeleteFiles then reads
		/// it.
		/// </summary>
		private string[] filelist = null;

		private IContainer components = null;

		private TextBox TbLog;

		private SplitContainer splitContainer1;

		private SplitContainer splitContainer2;

		private TextBox TbProtocol;

		private SplitContainer splitContainer3;

		private TreeView treeView1;

		private Button BtInfo;

		private delegate void BarCodeEnd();

		public FormE1_MXPLC_IMX_B()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Loop that handles one unit per pass. A missing serial number repeats the scanning
		/// without testing, up to three times; the fourth failed scan closes the form. num is
		/// counted up 0→1→2→3, and at 3 the check num &lt; 3 fails. When Test returns false the
		/// loop ends and the form stays open.
		/// </summary>
		private void Start()
		{
			// Set once per Start call, before the loop. If the operator declines a label in
			// FinalTest, it stays off for every later unit in this session.
			FormStart.printOKlabel = true;
			int num = 0;
            while (true)
			{
                this.createprotokol();
				foreach (TreeNode treeNode in this.treeView1.Nodes)
				{
					treeNode.Checked = true;
					treeNode.BackColor = Color.LightGray;
				}
				this.treeView1.SelectedNode = null;
				this.treeView1.Refresh();
				this.Text = FormStart.moduleNAME;
				if (FormStart.reclamationmode)
				{
					MessageBox.Show("Modul musí být testován na poslední aktivní PN včetně polotovaru!");
				}
				findpic.FIND("automat", splitContainer3.Panel2, Name);
				// First connection, using the configured address and port. StartTestRigol
				// reconnects with a fixed port.
				RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")));
				Thread.Sleep(500);
                new KillProcess("qbp");
                this.StartTestRigol();
				// Cleared before each dialog, so a dialog closed without a scan leaves null rather
				// than the previous board's value.
				FormStart.qrcode = null;
				FormQRCode formQRCode = new FormQRCode("Načti základní DPS");
				formQRCode.ShowDialog();
				DPSmainserialnumber = FormStart.qrcode;
				// The padding only affects the logged text; the stored value keeps its scanned
				// form. For example, "123" is logged as "000123".
				TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");
				FormStart.qrcode = null;
				FormQRCode formQRCode2 = new FormQRCode("Načti procesorovou DPS");
				formQRCode2.ShowDialog();
				DPSplcserialnumber = FormStart.qrcode;
				TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena procesorová DPS s číslem " + (DPSplcserialnumber ?? "").PadLeft(6, '0') + "\r\n");
				FormStart.qrcode = null;
				FormQRCode formQRCode3 = new FormQRCode("Načti desku s displejem nebo ledkami.");
				formQRCode3.ShowDialog();
				DPSledserialnumber = FormStart.qrcode;
				TbProtocol.AppendText(DateTime.Now.ToString() + " AUT: Načtena deska s LED s číslem " + (DPSledserialnumber ?? "").PadLeft(6, '0') + "\r\n");
				// The non-short-circuit | evaluates every comparison in a group. If any one of the
				// three boards is missing, the whole set is rescanned.
				if ((DPSplcserialnumber == "" | DPSplcserialnumber == null | DPSplcserialnumber == "000000") || (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000") || (DPSledserialnumber == "" | DPSledserialnumber == null | DPSledserialnumber == "000000"))
				{
					if (num < 3)
					{
						num++;
						continue;
					}
					Close();
					return;
				}
				if (!this.Test())
				{
					break;
				}
			}
		}

		/// <summary>
		/// Runs all checked steps for one unit, reports the result to the server and returns the
		/// operator's choice: true tests another unit, false ends Start's loop. A failed board
		/// check calls ShowError, which unchecks every node, so the steps that follow are skipped
		/// but the results are still sent.
		/// </summary>
		private bool Test()
		{
			this.treeView1.SelectedNode = null;
			error = false;
			foreach (TreeNode treeNode in this.treeView1.Nodes)
			{
				treeNode.Checked = true;
				treeNode.BackColor = Color.Transparent;
			}
			// Two identical serial numbers mean the same board was scanned twice.
			if ((DPSmainserialnumber == DPSplcserialnumber) | (DPSledserialnumber == DPSplcserialnumber) | (DPSledserialnumber == DPSmainserialnumber))
			{
                ShowError("Byly načteny stejné DPS !");
			}
			else
			{
				// The firmware check runs only on a main board that passed the product match.
				if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber))
				{
					ShowError("DPS " + DPSmainserialnumber + " není vhodná pro tento výrobek!");
				}
				else if (!MaNahranyFW(DPSmainserialnumber))
				{
					ShowError("Načtena základní deska, která nemá nahráný FW, sn: " + DPSmainserialnumber);
				}
				if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber))
				{
					ShowError("DPS " + DPSplcserialnumber + " není vhodná pro tento výrobek!");
				}
				if (!Vhodnadeska(FormStart.moduleID, DPSledserialnumber))
				{
					ShowError("DPS " + DPSledserialnumber + " není vhodná pro tento výrobek!");
				}
				MessageBox.Show("Připojte periferie, síť a napájení", "Připojte periferie, síť a napájení!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				// Node indexes follow the order in InitializeComponent: 0 power, 1 delete files, 2
				// test files, 3 beeper, 4 com, 5 RTC, 6 final files. Each passing step unchecks
				// its own node as well.
				if (treeView1.Nodes[0].Checked)
				{
					MinPowerTest(treeView1.Nodes[0]);
					Application.DoEvents();
				}
				if (treeView1.Nodes[1].Checked)
				{
					// The MAC comes from the server record of the PLC board, and SetmoduleIP needs
					// it. DeleteFiles needs the moduleip that SetmoduleIP sets.
					mac = zjistiMac(DPSplcserialnumber);
					SetmoduleIP();
					DeleteFiles(treeView1.Nodes[1]);
					Application.DoEvents();
				}
				if (treeView1.Nodes[2].Checked)
				{
					UploadTestFiles(treeView1.Nodes[2]);
					Application.DoEvents();
				}
				if (treeView1.Nodes[3].Checked)
				{
					// Power-cycles the unit before the operator is asked about the beeper.
					RestartModule();
					TestBeeper(treeView1.Nodes[3]);
					Application.DoEvents();
				}
				if (treeView1.Nodes[4].Checked)
				{
					// The four ports are tested one after another. Each call switches the output
					// on and waits 8 s first, so this step takes at least 32 s before the LED
					// check.
					testKomunikace(1, findsetting.FindValueOf("par_com1"), treeView1.Nodes[4]);
					testKomunikace(2, findsetting.FindValueOf("par_com2"), treeView1.Nodes[4]);
					testKomunikace(3, findsetting.FindValueOf("par_com3"), treeView1.Nodes[4]);
					testKomunikace(4, findsetting.FindValueOf("par_com4"), treeView1.Nodes[4]);
					TestLED(treeView1.Nodes[4]);
					Application.DoEvents();
				}
				if (treeView1.Nodes[5].Checked)
				{
					// The IP is sent again before telnet, after the power cycles in earlier steps.
					SetmoduleIP();
					RTCviaTelnet(treeView1.Nodes[5]);
					Application.DoEvents();
				}
				if (treeView1.Nodes[6].Checked)
				{
					FinalTest(treeView1.Nodes[6]);
					Application.DoEvents();
				}
			}
			// Each of the three serial numbers gets both the protocol and the log, whether the
			// unit passed or failed.
			SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtocol.Text, error);
			SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
			SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtocol.Text, error);
			SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);
			SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "protocol", TbProtocol.Text, error);
			SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "log", TbLog.Text, error);
			RIGOLDP832A.writeLine(":OUTP CH1,OFF");
			Thread.Sleep(100);
			TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
			Thread.Sleep(100);
			if (error)
			{
				// No closes the form and then falls through to return false. Yes returns true to
				// test another unit. Cancel returns false and leaves the form open.
				DialogResult dialogResult = MessageBox.Show("Špatné iPLC !!!\r\n Chcete pokračovat výrobou dalšího iPLC? ", "Výrobní test", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk);
				if (dialogResult == DialogResult.No)
				{
					Close();
				}
				if (dialogResult == DialogResult.Yes)
				{
					return true;
				}
				if (dialogResult == DialogResult.Cancel)
				{
					return false;
				}
			}
			else
			{
				DialogResult dialogResult = MessageBox.Show("iPLC bylo otestováno!\r\n Chcete pokračovat výrobou dalšího iPLC? ", "Výrobní test", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Asterisk);
				if (dialogResult == DialogResult.No)
				{
					Close();
				}
				if (dialogResult == DialogResult.Yes)
				{
					return true;
				}
				if (dialogResult == DialogResult.Cancel)
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Asks the CHIPTOOL helper to assign an address to the device with the current mac. On
		/// success it waits 2 s and takes moduleip from the iPLCIP setting. On failure moduleip
		/// keeps its previous value, which is empty for the first unit.
		/// </summary>
		private void SetmoduleIP()
		{
			CHIPTOOL cHIPTOOL = new CHIPTOOL();
			Writelog("Set IP");
			if (cHIPTOOL.SetIP(mac))
			{
				Thread.Sleep(2000);
				Writelog("Proběhlo nastavení IP adresy pomocí mac " + mac + " na adresu 192.168.1.37");
				moduleip = findsetting.FindValueOf("iPLCIP");
			}
		}

		/// <summary>
		/// Lists the module's files, first with the ftp/ftp login and, if that fails, with the
		/// service account, then deletes each listed entry. The service-account path ends with a
		/// power cycle and a new IP assignment. Exceptions, for example an entry shorter than three
		/// characters reaching Substring, are only logged.
		/// </summary>
		private void DeleteFiles(TreeNode node)
		{
			bool errorbefore = error;
			try
			{
				FTPGetFileList(filelist, "ftp", "ftp");
				if (error)
				{
					// Listing sets error to true or false itself, so this second check sees only
					// the result of the service-account attempt.
					FTPGetFileList(filelist, "FTP_SERVICE_USER", "FTP_SERVICE_PASSWORD");
					Writelog("Přihlášeno FTP pomocí servisního účtu");
					if (error)
					{
						node.Checked = false;
					}
					else
					{
						node.Checked = false;
						node.BackColor = Color.LightGreen;
						error = false;
                        string[] array = filelist;
						foreach (string text in array)
						{
							// Drops the first three characters of each listed name; for example,
							// "abcdefghij" becomes "defghij".
							string text2 = text.Substring(3, text.Length - 3);
							FTPDeleteFile("ftp://" + moduleip + "//A:/" + text2, "FTP_SERVICE_USER", "FTP_SERVICE_PASSWORD");
						}
					}
					RestartModule();
					SetmoduleIP();
				}
				else
				{
					Writelog("Přihlášeno FTP pomocí ftp ftp");
                    string[] array = filelist;
					foreach (string text3 in array)
					{
						string text4 = text3.Substring(3, text3.Length - 3);
						FTPDeleteFile("ftp://" + moduleip + "//A:/" + text4, "ftp", "ftp");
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
				Writelog(ex.ToString());
			}
			// Keeps a failure recorded before this step, because both branches can reset error to
			// false.
			error = errorbefore | error;
		}

		/// <summary>
		/// Reads product parameter 73 from the server. Its first line is a local directory, and
		/// every file directly in that directory is uploaded to the module. The node is colored by
		/// the combined result.
		/// </summary>
		private void UploadTestFiles(TreeNode node)
		{
			bool errorbefore = error;
			datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new string[2]
			{
				"\r\n",
				"\n"
			}, StringSplitOptions.None);
			Writelog("Testovací Projekt - parametr 73: " + datafromserver[0]);
			// Collapses doubled backslashes; a line reading D:\\\\tests becomes D:\\tests.
			string text = datafromserver[0].Replace("\\\\", "\\");
			string[] files = Directory.GetFiles(text);
			string[] array = files;
			bool chybauploadu = false;
			foreach (string filetoupload in array)
			{
				FTPUploadfile(filetoupload, "ftp", "ftp");
				// FTPUploadfile resets error at its start, so failures are collected here across
				// all files instead of only the last one counting.
				chybauploadu = chybauploadu || error;
			}
			error = error || chybauploadu;
			if (!error)
			{
				Writeprotocol("FILES", "Upload test files from " + text, "OK");
				node.BackColor = Color.LightGreen;
				node.Checked = false;
			}
			else
			{
				Writeprotocol("FILES", "Upload test files " + text, "BAD");
				node.BackColor = Color.Red;
				node.Checked = false;
				ShowError();
			}
			error = errorbefore | error;
		}

		/// <summary>
		/// Same as UploadTestFiles, but uses parameter 114. It clears the module through
		/// DeleteFiles, with the same node, before uploading. After that it waits 2 s.
		/// </summary>
		private void UploadFinalFiles(TreeNode node)
		{
			bool errorbefore = error;
			datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=114", "").Split(new string[2]
			{
				"\r\n",
				"\n"
			}, StringSplitOptions.None);
			Writelog("Testovací Projekt - parametr 114: " + datafromserver[0]);
			string text = datafromserver[0].Replace("\\\\", "\\");
			DeleteFiles(node);
			string[] files = Directory.GetFiles(text);
			string[] array = files;
			bool chybauploadu = false;
			foreach (string filetoupload in array)
			{
				FTPUploadfile(filetoupload, "ftp", "ftp");
				chybauploadu = chybauploadu || error;
			}
			error = error || chybauploadu;
			if (!error)
			{
				Writeprotocol("FILES", "Upload final files from " + text, "OK");
				node.BackColor = Color.LightGreen;
				node.Checked = false;
			}
			else
			{
				Writeprotocol("FILES", "Upload final files " + text, "BAD");
				node.BackColor = Color.Red;
				node.Checked = false;
				ShowError();
			}
			error = errorbefore | error;
			Thread.Sleep(2000);
		}

		/// <summary>
		/// Stores one file in the module's A: root under its local file name, in 2048-byte chunks
		/// with a 5 s timeout. A 5000-byte file is sent as 2048, 2048 and 904 bytes. Any exception
		/// logs ERROR and calls ShowError(), which sets error and unchecks all nodes.
		/// </summary>
		private void FTPUploadfile(string filetoupload, string user, string password)
		{
			error = false;
			try
			{
                FileInfo fileInfo = new FileInfo(filetoupload);
                var ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "/A:/" + fileInfo.Name));
				ftpWebRequest.Credentials = new NetworkCredential(user, password);
				ftpWebRequest.KeepAlive = false;
				ftpWebRequest.Timeout = 5000;
				ftpWebRequest.Method = "STOR";
				ftpWebRequest.UseBinary = true;
				ftpWebRequest.ContentLength = fileInfo.Length;
				int num = 2048;
				byte[] buffer = new byte[num];
				Thread.Sleep(200);
                FileStream fileStream = fileInfo.OpenRead();
				Thread.Sleep(200);
                Stream requestStream = ftpWebRequest.GetRequestStream();
				int num2 = fileStream.Read(buffer, 0, num);
				while (num2 != 0)
				{
					requestStream.Write(buffer, 0, num2);
					num2 = fileStream.Read(buffer, 0, num);
				}
				requestStream.Close();
				fileStream.Close();
				TbLog.AppendText(DateTime.Now.ToString() + " Uploading file: " + filetoupload.ToString() + " OK\r\n");
			}
			catch
			{
				TbLog.AppendText(DateTime.Now.ToString() + " Uploading file : " + filetoupload.ToString() + " ERROR\r\n");
				ShowError();
			}
		}

		/// <summary>
		/// Requests an NLST listing of A: in active mode with a 1 s timeout. The reply is split on
		/// CRLF with empty entries dropped, and the result goes into the filelist field. error is
		/// set to true on failure and to false on success, and DeleteFiles relies on that to choose
		/// its credentials.
		/// </summary>
		private void FTPGetFileList(string[] FTPFileList, string user, string password)
		{
			try
			{
                var ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + moduleip + "//A:"));
				ftpWebRequest.Credentials = new NetworkCredential(user, password);
				ftpWebRequest.Timeout = 1000;
				ftpWebRequest.KeepAlive = true;
				ftpWebRequest.Method = "NLST";
				ftpWebRequest.UseBinary = true;
				ftpWebRequest.UsePassive = false;
                using (FtpWebResponse ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse())
				{
					using (StreamReader streamReader = new StreamReader(ftpWebResponse.GetResponseStream()))
					{
						filelist = streamReader.ReadToEnd().Split(new string[1]
						{
							"\r\n"
						}, StringSplitOptions.RemoveEmptyEntries);
                        string[] array = filelist;
						foreach (string str in array)
						{
							TbLog.AppendText(DateTime.Now.ToString() + " File in iPLC : " + str + "\r\n");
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
		}

		/// <summary>
		/// Sends DELE for one full ftp URI. A failure sets error but never clears it, so one failed
		/// delete marks the whole batch as failed.
		/// </summary>
		private void FTPDeleteFile(string filename, string user, string password)
		{
			try
			{
                var ftpWebRequest = (FtpWebRequest)WebRequest.Create(new Uri(filename));
				ftpWebRequest.Credentials = new NetworkCredential(user, password);
				ftpWebRequest.Method = "DELE";
				ftpWebRequest.UsePassive = false;
				ftpWebRequest.UseBinary = true;
				ftpWebRequest.Timeout = 3000;
				ftpWebRequest.KeepAlive = true;
				ftpWebRequest.EnableSsl = false;
                var ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse();
				ftpWebResponse.Close();
				TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + " |OK|\r\n");
			}
			catch
			{
				TbLog.AppendText(DateTime.Now.ToString() + " Deleting file : " + filename + " |ERROR|\r\n");
				error = true;
			}
		}

		/// <summary>
		/// Start runs inside the Load handler on the UI thread. The whole test loop blocks there,
		/// and the Application.DoEvents calls keep the window repainting.
		/// </summary>
		private void FormMain_Load(object sender, EventArgs e)
		{
			Start();
		}

		private void FormUI010_FormClosed(object sender, FormClosedEventArgs e)
		{
        }

		/// <summary>
		/// Sets channel 1 to 24 V with a 2.0 A limit, switches it on, waits 20 s and queries the
		/// power draw. The pass range is exclusive: 2.7 W and 6.0 W both fail.
		/// </summary>
		private void MinPowerTest(TreeNode node)
		{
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
				minpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
				if (minpower > 2.7 & minpower < 6.0)
				{
					Writeprotocol("POWER", "Power test: " + minpower + " (2.7W - 6.0W) ", "OK");
					TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower + "W \t\t|OK|\r\n");
					node.BackColor = Color.LightGreen;
					node.Checked = false;
				}
				else
				{
					Writeprotocol("POWER", "Power test: " + minpower + " (2.7W - 6.0W) ", "BAD");
					TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower + "W \t\t|BAD|\r\n");
					node.BackColor = Color.Red;
					node.Checked = false;
					ShowError();
				}
			}
			catch
			{
				// If the read or the parse throws, the unit fails with the previous minpower value
				// in the text, and the node color is left unchanged.
				Writeprotocol("POWER", "Power test: " + minpower + " (2.7W - 6.0W) ", "BAD");
				TbLog.AppendText(DateTime.Now.ToString() + ": Power (24V DC):  " + minpower + "W \t\t|BAD|\r\n");
				ShowError();
			}
		}

		/// <summary>
		/// Switches the output on, waits 8 s, then passes only if testcom returns the same number
		/// as PLCport. A timeout makes testcom return 5, which never matches ports 1 to 4.
		/// </summary>
		private bool testKomunikace(int PLCport, string PCcom, TreeNode node)
		{
			RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n");
			Thread.Sleep(8000);
			com1 = 0;
			com1 = testcom(PLCport, PCcom);
			if (com1 != PLCport)
			{
				Writeprotocol("COM", PLCport + " communication test ", "BAD");
				TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport + " ERROR\r\n");
				node.BackColor = Color.Red;
				node.Checked = false;
                ShowError();
				return false;
			}
			Writeprotocol("COM", PLCport + " communication test ", "OK");
			TbLog.AppendText(DateTime.Now.ToString() + ": Test COM" + PLCport + " OK\r\n");
			node.BackColor = Color.LightGreen;
			node.Checked = false;
			return true;
		}

		/// <summary>
		/// Opens the given PC port at 9600 8N1 with a 12 s read timeout and reads bytes one at a
		/// time. Each byte is appended to text as two upper-case hex digits, and reading stops when
		/// text holds at least 16 hex digits (8 bytes) and one of four fixed patterns. A read
		/// timeout, which also happens when opening failed, sets the result to 5.
		/// </summary>
		private int testcom(int port, string com)
		{
			while (test.IsOpen)
			{
				test.Close();
				Thread.Sleep(200);
			}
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
				ShowError("Nebylo možné port " + com + " otevřít" + ex.ToString());
			}
            int num = 5;
			string text = "";
			while (true)
			{
                int num2;
				try
				{
					num2 = test.ReadByte();
					string str = $"{num2:X2}";
					text += str;
				}
				catch
				{
					num = 5;
					break;
				}
				// Checks each of the four patterns the same way. The first one found with enough
				// data ends the loop; otherwise the loop reads the next byte.
				if (text.IndexOf("0103000A", 0) <= -1 || text.Length < 16)
				{
					if (text.IndexOf("0103000B", 0) <= -1 || text.Length < 16)
					{
						if (text.IndexOf("0103000C", 0) <= -1 || text.Length < 16)
						{
							if (text.IndexOf("0103000D", 0) <= -1 || text.Length < 16)
							{
								continue;
							}
							break;
						}
						break;
					}
					break;
				}
				break;
			}
			// Each pattern found in text gets its own fixed seven-byte reply and sets the return
			// value to 1, 2, 3 or 4. If several patterns are present, the last check that matches
			// wins.
			if (text.IndexOf("0103000A", 0) > -1)
			{
				byte[] array = new byte[7]
				{
					1,
					3,
					2,
					0,
					1,
					121,
					132
				};
				test.Write(array, 0, array.Length);
				num = 1;
			}
			if (text.IndexOf("0103000B", 0) > -1)
			{
				byte[] array2 = new byte[7]
				{
					1,
					3,
					2,
					0,
					2,
					57,
					133
				};
				test.Write(array2, 0, array2.Length);
				num = 2;
			}
			if (text.IndexOf("0103000C", 0) > -1)
			{
				byte[] array3 = new byte[7]
				{
					1,
					3,
					2,
					0,
					3,
					248,
					69
				};
				test.Write(array3, 0, array3.Length);
				num = 3;
			}
			if (text.IndexOf("0103000D", 0) > -1)
			{
				byte[] array4 = new byte[7]
				{
					1,
					3,
					2,
					0,
					4,
					185,
					135
				};
				test.Write(array4, 0, array4.Length);
				num = 4;
			}
			try
			{
				test.Close();
				return num;
			}
			catch (Exception ex2)
			{
				ShowError("Nebylo možné port " + com + " zavřít" + ex2.ToString());
				return num;
			}
		}

		/// <summary>
		/// Switches the output off for 5 s, then on, and waits 20 s. Every call costs about 25 s.
		/// </summary>
		private void RestartModule()
		{
			RIGOLDP832A.writeLine(":OUTP CH1,OFF\r\n");
			Thread.Sleep(100);
			TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:OFF\r\n");
			Thread.Sleep(5000);
			RIGOLDP832A.writeLine(":OUTP CH1,ON\r\n");
			Thread.Sleep(100);
			TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:ON\r\n");
			Thread.Sleep(20000);
		}

		/// <summary>
		/// Passes or fails only on the operator's Yes or No.
		/// </summary>
		private void TestBeeper(TreeNode node)
		{
			DialogResult dialogResult = MessageBox.Show("Byl slyšet pípák?", "Test Beeper", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
			if (dialogResult == DialogResult.Yes)
			{
				node.BackColor = Color.LightGreen;
				node.Checked = false;
				Writeprotocol("BEEPER", "Beeper test ", "OK");
				TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  OK \r\n");
			}
			else
			{
				Writeprotocol("BEEPER", "Beeper test ", "BAD");
				TbLog.AppendText(DateTime.Now.ToString() + ": iPLC beeper :  ERROR \r\n");
				node.BackColor = Color.Red;
				node.Checked = false;
                ShowError();
			}
		}

		/// <summary>
		/// Marks the unit as failed without a dialog or a protocol line, and unchecks every node so
		/// the following steps in Test are skipped.
		/// </summary>
		private void ShowError()
		{
			foreach (TreeNode node in this.treeView1.Nodes)
			{
				node.Checked = false;
			}
			error = true;
		}

		/// <summary>
		/// Opens new ports on the four configured PC ports, each with a DataReceived handler that
		/// answers requests, and asks the operator whether all communication LEDs blink. The ports
		/// are closed once the operator answers. A pass only unchecks the node, so the color set by
		/// testKomunikace stays.
		/// </summary>
		private void TestLED(TreeNode node)
		{
			TbLog.AppendText(DateTime.Now.ToString() + ": iPLC LED Test ...\r\n");
			SerialPort serialPort = new SerialPort();
			if (!serialPort.IsOpen)
			{
				serialPort.PortName = findsetting.FindValueOf("par_com1");
				serialPort.BaudRate = 9600;
				serialPort.DataBits = 8;
				serialPort.Parity = Parity.None;
				serialPort.StopBits = StopBits.One;
				serialPort.WriteBufferSize = 30000;
				serialPort.Close();
				serialPort.Open();
				serialPort.DiscardOutBuffer();
				serialPort.DiscardInBuffer();
				serialPort.ReadTimeout = 50;
			}
			else
			{
				serialPort.Close();
				serialPort.Open();
			}
			// Each port gets its own handler, and the reply bytes differ between handlers, so the
			// handler must match the port name read from settings.
			serialPort.DataReceived += testkontrola1;
			SerialPort serialPort2 = new SerialPort();
			if (!serialPort2.IsOpen)
			{
				serialPort2.PortName = findsetting.FindValueOf("par_com2");
				serialPort2.BaudRate = 9600;
				serialPort2.DataBits = 8;
				serialPort2.Parity = Parity.None;
				serialPort2.StopBits = StopBits.One;
				serialPort2.WriteBufferSize = 30000;
				serialPort2.Close();
				serialPort2.Open();
				serialPort2.DiscardOutBuffer();
				serialPort2.DiscardInBuffer();
				serialPort2.ReadTimeout = 50;
			}
			else
			{
				serialPort2.Close();
				serialPort2.Open();
			}
			serialPort2.DataReceived += testkontrola2;
			SerialPort serialPort3 = new SerialPort();
			if (!serialPort3.IsOpen)
			{
				serialPort3.PortName = findsetting.FindValueOf("par_com3");
				serialPort3.BaudRate = 9600;
				serialPort3.DataBits = 8;
				serialPort3.Parity = Parity.None;
				serialPort3.StopBits = StopBits.One;
				serialPort3.WriteBufferSize = 30000;
				serialPort3.Close();
				serialPort3.Open();
				serialPort3.DiscardOutBuffer();
				serialPort3.DiscardInBuffer();
				serialPort3.ReadTimeout = 50;
			}
			else
			{
				serialPort3.Close();
				serialPort3.Open();
			}
			serialPort3.DataReceived += testkontrola3;
			SerialPort serialPort4 = new SerialPort();
			if (!serialPort4.IsOpen)
			{
				serialPort4.PortName = findsetting.FindValueOf("par_com4");
				serialPort4.BaudRate = 9600;
				serialPort4.DataBits = 8;
				serialPort4.Parity = Parity.None;
				serialPort4.StopBits = StopBits.One;
				serialPort4.WriteBufferSize = 30000;
				serialPort4.Close();
				serialPort4.Open();
				serialPort4.DiscardOutBuffer();
				serialPort4.DiscardInBuffer();
				serialPort4.ReadTimeout = 50;
			}
			else
			{
				serialPort4.Close();
				serialPort4.Open();
			}
			serialPort4.DataReceived += testkontrola4;
			DialogResult dialogResult = MessageBox.Show("Blikají všechny komunikační diody?", "Test LED", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
			if (dialogResult == DialogResult.Yes)
			{
				node.Checked = false;
				TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  OK \r\n");
				Writeprotocol("COM LED", "Comm LED test", "OK");
			}
			else
			{
				TbLog.AppendText(DateTime.Now.ToString() + ": iPLC Comm LED test :  ERROR \r\n");
				Writeprotocol("COM LED", "Comm LED test", "BAD");
				node.BackColor = Color.Red;
				node.Checked = false;
                ShowError();
			}
			serialPort.Close();
			serialPort2.Close();
			serialPort3.Close();
			serialPort4.Close();
		}

		/// <summary>
		/// Runs on the port's event thread for each received chunk. It waits 40 ms for the rest of
		/// the request, discards the input and writes this port's fixed reply. Exceptions, for
		/// example from a port that was already closed, are ignored. testkontrola2 to 4 differ only
		/// in the reply bytes.
		/// </summary>
		private void testkontrola1(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
                var serialPort = (SerialPort)sender;
				Thread.Sleep(40);
				serialPort.ReadExisting();
				byte[] array = new byte[7]
				{
					1,
					3,
					2,
					0,
					1,
					121,
					132
				};
				serialPort.Write(array, 0, array.Length);
			}
			catch
			{
			}
		}

		private void testkontrola2(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
                var serialPort = (SerialPort)sender;
				Thread.Sleep(40);
				serialPort.ReadExisting();
				byte[] array = new byte[7]
				{
					1,
					3,
					2,
					0,
					2,
					57,
					133
				};
				serialPort.Write(array, 0, array.Length);
			}
			catch
			{
			}
		}

		private void testkontrola3(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
                var serialPort = (SerialPort)sender;
				Thread.Sleep(40);
				serialPort.ReadExisting();
				byte[] array = new byte[7]
				{
					1,
					3,
					2,
					0,
					3,
					248,
					69
				};
				serialPort.Write(array, 0, array.Length);
			}
			catch
			{
			}
		}

		private void testkontrola4(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
                var serialPort = (SerialPort)sender;
				Thread.Sleep(40);
				serialPort.ReadExisting();
				byte[] array = new byte[7]
				{
					1,
					3,
					2,
					0,
					4,
					185,
					135
				};
				serialPort.Write(array, 0, array.Length);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Takes moduleip from settings and uploads the final files, showing the result on node 7
		/// ("Save protocol"). It then offers a label while printOKlabel is set; answering No turns
		/// it off.
		/// </summary>
		private void FinalTest(TreeNode node)
		{
			moduleip = findsetting.FindValueOf("iPLCIP");
			UploadFinalFiles(treeView1.Nodes[7]);
			if (FormStart.printOKlabel)
			{
				DialogResult dialogResult = MessageBox.Show("Chcete vytisknout označovací štítek?", "Označovací štítek", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
				if (dialogResult == DialogResult.Yes)
				{
					PrintInfoLabel();
				}
				else
				{
					FormStart.printOKlabel = false;
				}
			}
		}

		private bool Vhodnadeska(string idvyrobku, string DPSserial)
		{
			try
			{
				string[] array = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[2]
				{
					"\r\n",
					"\n"
				}, StringSplitOptions.None);
				array[0] = "";
				string[] array2 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[2]
				{
					"\r\n",
					"\n"
				}, StringSplitOptions.None);
				array2[0] = "";
				string[] array3 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSserial, "").Split(new string[2]
				{
					"\r\n",
					"\n"
				}, StringSplitOptions.None);
				array3[0] = "";
				string[] array4 = array;
				foreach (string text in array4)
				{
					if (text != "" && text.Split(';')[0] == array3[1].Split(';')[1])
					{
						return true;
					}
				}
				string[] array5 = array;
				foreach (string text2 in array5)
				{
					if (text2 != "" && text2.Split(';')[1] == array2[1].Split(';')[6])
					{
						MessageBox.Show("Musí být použita deska: " + array2[1].Split(';')[6]);
					}
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Opens the clicked picture's file with its associated program.
		/// </summary>
		private void OpenPictures(object sender, EventArgs e)
		{
            var pictureBox = sender as PictureBox;
			if (pictureBox != null)
			{
				Process.Start(pictureBox.ImageLocation);
			}
		}

		/// <summary>
		/// Clears the log and starts a new protocol header with the name and the tester, once per
		/// unit in Start.
		/// </summary>
		private void createprotokol()
		{
			TbLog.Clear();
			TbLog.Refresh();
			TbProtocol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
			TbProtocol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");
		}

		/// <summary>
		/// Calls DoEvents so each line appears during long blocking steps.
		/// </summary>
		private void Writelog(string message)
		{
			TbLog.Refresh();
			TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
			Application.DoEvents();
			TbLog.Refresh();
		}

		/// <summary>
		/// Pads "fce: message" with spaces to 70 characters so the status column lines up in the
		/// fixed-width protocol box. "BEEPER: Beeper test " is 20 characters and gets 50 spaces;
		/// text longer than 70 is not padded.
		/// </summary>
		private void Writeprotocol(string fce, string message, string Status)
		{
			TbLog.Refresh();
			string text = fce + ": " + message;
			int num = 70 - text.Length;
			string text2 = text;
			for (int i = 0; i < num; i++)
			{
				text2 += " ";
			}
			TbProtocol.AppendText(DateTime.Now.ToString() + " " + text2 + "|" + Status + "|\r\n");
			Application.DoEvents();
		}

		/// <summary>
		/// Reconnects on port 5555 and checks the identity reply for a fixed model substring. On a
		/// match it selects channel 1 at 24 V with a 1 A limit, without switching the output on. A
		/// mismatch is logged and shown, but Start continues.
		/// </summary>
		private void StartTestRigol()
		{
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
				TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
				MessageBox.Show("Power source RigolDP832 not connected!\r\n");
			}
		}

		/// <summary>
		/// Only acts while error is still false, so just the first failure of a unit gets the
		/// dialog and the protocol line. FormStart.returnvalue 1 prints an error label and 3 skips
		/// printing. After that the message is written to the protocol, all nodes are unchecked and
		/// error is set.
		/// </summary>
		private void ShowError(string chyba)
		{
			if (!error)
			{
				FormWhatDoNext formWhatDoNext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
				formWhatDoNext.ShowDialog();
				switch (FormStart.returnvalue)
				{
				case 1:
				{
					// Padding to 130 characters lets the two Substring calls take characters 0 to
					// 59 and 60 to 129 for the two label lines. A 45-character message gives a
					// first line of the message plus 15 spaces and a second line of all spaces.
					chyba = chyba.PadRight(130, ' ');
					string nahore = "ERROR: ";
					string text = chyba.Substring(0, 60);
					string dole = chyba.Substring(60, 70);
					string jmeno = FormStart.uzivatelJmeno;
					string datum = DateTime.Now.ToString();
					string sn_main = DPSmainserialnumber;
					string sn_slave = DPSmainserialnumber;
					string result = "ERROR";
					string copies = "1";
					string tiskarna = FormStart.printerNAME;
					new PrintLabelviamng().Print(nahore, text, dole, jmeno, datum, sn_main, sn_slave, result, copies, tiskarna);
					break;
				}
				case 3:
					break;
				}
				TbProtocol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
				foreach (TreeNode node in this.treeView1.Nodes)
				{
					node.Checked = false;
				}
				error = true;
			}
		}

		/// <summary>
		/// Prints the pass label. sn_main is the last six characters of mac, so mac must be at
		/// least six characters long: "001122AABBCC" gives "AABBCC".
		/// </summary>
		private void PrintInfoLabel()
		{
			string nahore = "PN:" + FormStart.moduleID;
			string text = "Otestováno";
			string dole2 = "MainDPS:" + DPSmainserialnumber + " + PlcDPS:" + DPSplcserialnumber;
			string jmeno = FormStart.uzivatelJmeno;
			string datum_cas = DateTime.Now.ToString();
			string sn_main = mac.Substring(mac.Length - 6, 6);
			string sn_slave = "MAC " + mac;
			string result = "TESTED";
			string copies = "1";
			string tiskarna = FormStart.printerNAME;
            new PrintLabelviamng().Print(nahore, text, dole2, jmeno, datum_cas, sn_main, sn_slave, result, copies, tiskarna);
		}

		/// <summary>
		/// Pads the serial number to at least five digits ("123" → "00123") and reads the board's
		/// info lines. It returns true when any line's sixth field parses as an integer above 0.
		/// Lines that are blank, too short or not numeric throw inside the inner try and are
		/// skipped.
		/// </summary>
		private bool MaNahranyFW(string SerialNumber)
		{
			try
			{
				string[] array = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber.PadLeft(5, '0'), "").Split(new string[2]
				{
					"\r\n",
					"\n"
				}, StringSplitOptions.None);
				array[0] = "";
				string[] array2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=ma_deska_polotovar&dps_vc=" + SerialNumber.PadLeft(5, '0'), "").Split(new char[1]
				{
					';'
				}, StringSplitOptions.None);
				string[] array3 = array;
				foreach (string text2 in array3)
				{
					string[] array4 = text2.Split(';');
					try
					{
						if (int.Parse(array4[5]) > 0)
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

		/// <summary>
		/// Opens a new connection and logs in with a 5 s timeout. It succeeds only if the login
		/// reply contains "logged in"; otherwise it records the failure through ShowError.
		/// </summary>
		private bool OpenTelnet(string IP, int Port, string user, string password)
		{
			Writelog("TELNET: connecting...");
			telnet = new TelnetConnection(IP, Port);
			string text = telnet.Login(user, password, 5000);
			Writelog("TELNET: " + text);
			if (text.Contains("logged in"))
			{
				Writelog(telnet.Read() + "TELNET: logged in TELNET");
				return true;
			}
			Writelog(telnet.Read() + "TELNET: connection ERROR!");
			ShowError("TELNET: connection ERROR!");
			return false;
		}

		/// <summary>
		/// Sends one line and waits 2 s, then returns whatever has arrived by then. A slower reply
		/// is lost to this call.
		/// </summary>
		private string Writetelnet(string message)
		{
			telnet.WriteLine(message);
			Writelog("TELNET WRITE: " + message);
			Thread.Sleep(2000);
			string text = telnet.Read();
			Writelog("TELNET READ: " + text);
			return text;
		}

		/// <summary>
		/// Replaces CR and LF with spaces so the reply fits on one log line.
		/// </summary>
		private string Readtelnet()
		{
			Thread.Sleep(1000);
			string text = telnet.Read().Replace('\r', ' ').Replace('\n', ' ');
			Writelog("TELNET READ: " + text);
			return text;
		}

		/// <summary>
		/// Sets the module's date and RTC from the PC's UTC clock, power-cycles the module, logs in
		/// again and checks that the time and date replies contain the current UTC values. Each
		/// connect is retried once when the first attempt leaves no connection.
		/// </summary>
		private void RTCviaTelnet(TreeNode node)
		{
			OpenTelnet(moduleip, 23, "tel", "tel");
			if (!telnet.IsConnected)
			{
				OpenTelnet(moduleip, 23, "tel", "tel");
			}
			// The set command uses unpadded numbers, so day 5 of month 3 is sent as 5.3 followed
			// by the year. The later check looks for zero-padded 05.03.
			string message = "date " + DateTime.UtcNow.Day + "." + DateTime.UtcNow.Month + "." + DateTime.UtcNow.Year;
			Writetelnet(message);
			Thread.Sleep(2000);
			message = "date setRTC";
			Writetelnet(message);
			Thread.Sleep(2000);
			message = "time " + DateTime.UtcNow.Hour.ToString().PadLeft(2, '0') + ":" + DateTime.UtcNow.Minute.ToString().PadLeft(2, '0') + ":" + DateTime.UtcNow.Second.ToString().PadLeft(2, '0');
			Writetelnet(message);
			Thread.Sleep(1000);
			message = "time setRTC";
			Writetelnet(message);
			Thread.Sleep(2000);
			message = "test_RTC 2";
			Writetelnet(message);
			Thread.Sleep(2000);
			string text = Readtelnet();
			Writelog(text);
			RestartModule();
			OpenTelnet(moduleip, 23, "tel", "tel");
			if (!telnet.IsConnected)
			{
				OpenTelnet(moduleip, 23, "tel", "tel");
			}
			message = "\r\n";
			Writetelnet(message);
			Thread.Sleep(2000);
			message = "time";
			// Only hours and minutes are compared after the 25 s restart, which leaves the seconds
			// free to differ.
			string value = DateTime.UtcNow.Hour.ToString().PadLeft(2, '0') + ":" + DateTime.UtcNow.Minute.ToString().PadLeft(2, '0');
			if (!Writetelnet(message).Contains(value))
			{
				Writelog("Set RTC ERROR");
				Writeprotocol("RTC", "Set RTC", "ERROR");
				node.BackColor = Color.Red;
				ShowError("Nastavení RTC ERROR");
			}
			message = "date";
			string value2 = DateTime.UtcNow.Day.ToString().PadLeft(2, '0') + "." + DateTime.UtcNow.Month.ToString().PadLeft(2, '0');
			if (Writetelnet(message).Contains(value2))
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
			node.Checked = false;
		}

		/// <summary>
		/// Moves the splitter left so the protocol box gets most of the width; clicking the log box
		/// moves it right.
		/// </summary>
		private void TbProtocol_Click(object sender, EventArgs e)
		{
			splitContainer2.SplitterDistance = 100;
			Refresh();
		}

		private void TbLog_Click(object sender, EventArgs e)
		{
			splitContainer2.SplitterDistance = 700;
			Refresh();
		}

		private string zjistiMac(string SNdeskaSmac)
		{
			string text = "";
			datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new string[2]
			{
				"\r\n",
				"\n"
			}, StringSplitOptions.None);
			rozdelenaradka = datafromserver[1].Split(';');
			if (rozdelenaradka.Length == 8 && rozdelenaradka[7] != "")
			{
				string[] array = rozdelenaradka[7].Split('~');
				text = array[0];
				Writelog("DPS: " + SNdeskaSmac + " Již obsahuje MAC adresu: " + text);
				return text;
			}
			text = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + SNdeskaSmac + "&id_vyrobku=" + FormStart.moduleID, "");
			Writelog(" Pro DPS: " + SNdeskaSmac + " byla vygenerována nová mac adresa: " + text);
			return text;
		}

		protected override void  Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout. The eight nodes are added in the order that sets the indexes Test and
		/// FinalTest use, and Load is wired to FormMain_Load, which starts the test loop.
		/// </summary>
		private void InitializeComponent()
		{
			TreeNode value = new TreeNode("Test min power");
			TreeNode value2 = new TreeNode("Delete files");
			TreeNode value3 = new TreeNode("Upload test files");
			TreeNode value4 = new TreeNode("Test beeper");
			TreeNode value5 = new TreeNode("Test com");
			TreeNode value6 = new TreeNode("Set RTC");
			TreeNode value7 = new TreeNode("Upload final files");
			TreeNode value8 = new TreeNode("Save protocol");
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(FormE1_MXPLC_IMX_B));
			this.TbLog = new System.Windows.Forms.TextBox();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer3 = new System.Windows.Forms.SplitContainer();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.BtInfo = new System.Windows.Forms.Button();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.TbProtocol = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)this.splitContainer1).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.splitContainer3).BeginInit();
			this.splitContainer3.Panel1.SuspendLayout();
			this.splitContainer3.Panel2.SuspendLayout();
			this.splitContainer3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.splitContainer2).BeginInit();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			this.SuspendLayout();
			this.TbLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TbLog.Location = new System.Drawing.Point(0, 0);
			this.TbLog.Multiline = true;
			this.TbLog.Name = "TbLog";
			this.TbLog.Size = new System.Drawing.Size(387, 264);
			this.TbLog.TabIndex = 3;
			this.TbLog.Click += new System.EventHandler(this.TbLog_Click);
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer3);
			this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
			this.splitContainer1.Size = new System.Drawing.Size(784, 504);
			this.splitContainer1.SplitterDistance = 236;
			this.splitContainer1.TabIndex = 5;
			this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer3.Location = new System.Drawing.Point(0, 0);
			this.splitContainer3.Name = "splitContainer3";
			this.splitContainer3.Panel1.Controls.Add(this.treeView1);
			this.splitContainer3.Panel2.Controls.Add(this.BtInfo);
			this.splitContainer3.Size = new System.Drawing.Size(784, 236);
			this.splitContainer3.SplitterDistance = 387;
			this.splitContainer3.TabIndex = 0;
			this.treeView1.CheckBoxes = true;
			this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 238);
			this.treeView1.Location = new System.Drawing.Point(0, 0);
			this.treeView1.Name = "treeView1";
			value.Checked = true;
			value.Name = "Node1";
			value.Text = "Test min power";
			value2.Checked = true;
			value2.Name = "Node0";
			value2.Text = "Delete files";
			value3.Checked = true;
			value3.Name = "Node0";
			value3.Text = "Upload test files";
			value4.Checked = true;
			value4.Name = "Node4";
			value4.Text = "Test beeper";
			value5.Checked = true;
			value5.Name = "Node0";
			value5.Text = "Test com";
			value6.Checked = true;
			value6.Name = "Node3";
			value6.Text = "Set RTC";
			value7.Checked = true;
			value7.Name = "Node6";
			value7.Text = "Upload final files";
			value8.Checked = true;
			value8.Name = "Node2";
			value8.Text = "Save protocol";
			this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[8]
			{
				value,
				value2,
				value3,
				value4,
				value5,
				value6,
				value7,
				value8
			});
			this.treeView1.Size = new System.Drawing.Size(387, 236);
			this.treeView1.TabIndex = 0;
			this.BtInfo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.BtInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 48f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 238);
			this.BtInfo.Location = new System.Drawing.Point(0, 0);
			this.BtInfo.Name = "BtInfo";
			this.BtInfo.Size = new System.Drawing.Size(393, 236);
			this.BtInfo.TabIndex = 5;
			this.BtInfo.Text = "...";
			this.BtInfo.UseVisualStyleBackColor = true;
			this.BtInfo.Visible = false;
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Panel1.Controls.Add(this.TbLog);
			this.splitContainer2.Panel2.Controls.Add(this.TbProtocol);
			this.splitContainer2.Size = new System.Drawing.Size(784, 264);
			this.splitContainer2.SplitterDistance = 387;
			this.splitContainer2.TabIndex = 4;
			this.TbProtocol.AcceptsTab = true;
			this.TbProtocol.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TbProtocol.Font = new System.Drawing.Font("Courier New", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 238);
			this.TbProtocol.Location = new System.Drawing.Point(0, 0);
			this.TbProtocol.Multiline = true;
			this.TbProtocol.Name = "TbProtocol";
			this.TbProtocol.Size = new System.Drawing.Size(393, 264);
			this.TbProtocol.TabIndex = 0;
			this.TbProtocol.Click += new System.EventHandler(this.TbProtocol_Click);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(784, 504);
			base.Controls.Add(this.splitContainer1);
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			base.Name = "FormE1_MXPLC_IMX_B";
			this.Text = "MXPLC_Runtime test";
			base.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			base.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormUI010_FormClosed);
			base.Load += new System.EventHandler(this.FormMain_Load);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.splitContainer1).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer3.Panel1.ResumeLayout(false);
			this.splitContainer3.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)this.splitContainer3).EndInit();
			this.splitContainer3.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel1.PerformLayout();
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.splitContainer2).EndInit();
			this.splitContainer2.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
