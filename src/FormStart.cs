/*
 * Main window. It holds the state every station shares: the operator, the order item and the
 * product being made, the settings table from settings.txt, the processor table from
 * procesortype.txt, and the answers the dialogs leave behind. The operator fills in who works
 * on what, picks a station from the list and starts it; the station runs its test from its Load
 * and, when it closes, leaves in work whether the board goes on to mechanical production.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormStart : Form
    {
        public static string moduleID = "", moduleNAME = "", polozkaobjednavkyID = "", UzivatelID = "", uzivatelJmeno = "",
            kazetaNAME = "", printerNAME = "", qrcode, qrcodestring = "", barcode, work = "", reklamacevc = "";
        public static bool reclamationmode, manualstart, StopOnError, printOKlabel;
        public static int returnvalue, setaddress, setbaudrate;
        /// <summary>
        /// SETTINGS: row 0 names, row 1 values. PROCESORTYPE: one row per processor, column 0 a part of
        /// the processor type in the firmware list, column 1 the station's upload method. FW: the
        /// firmware list each station loads from the server.
        /// </summary>
        public static string[,] SETTINGS = new string[2, 0], PROCESORTYPE = new string[0, 2], FW = new string[0, 6];
        /// <summary>
        /// Per-station values of the older stations, read from savedata\<station>.txt when it starts.
        /// </summary>
        public static string[] SAVEDATA = new string[24].Select(s => "").ToArray();
        public static SerialPort CalibratorPort = new SerialPort(), RIGOLDP832ASerialPort = new SerialPort();

        FindSettings findsetting = new FindSettings();
        Type[] stations;

        public FormStart()
        {
            InitializeComponent();
            SETTINGS = ReadTable("settings.txt", true);
            PROCESORTYPE = ReadTable("procesortype.txt", false);
            kazetaNAME = findsetting.FindValueOf("KazetaName");
            printerNAME = findsetting.FindValueOf("PrinterName");
            string[] dialogs = { "FormStart", "FormRemoveBadPCB", "FormSettings" };
            stations = GetType().Assembly.GetTypes()
                .Where(t => t.Namespace == "AutoTester3" && t.IsSubclassOf(typeof(Form)) && !dialogs.Contains(t.Name) && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.Name).ToArray();
            LbStations.Items.AddRange(stations.Select(t => t.Name).ToArray());
        }

        /// <summary>
        /// Reads "name;value" lines of a file beside the program into [2, N] (by columns) or [N, 2].
        /// </summary>
        static string[,] ReadTable(string file, bool bycolumns)
        {
            string[][] rows = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file))
                .Where(l => l.Contains(';')).Select(l => l.Split(new[] { ';' }, 2)).ToArray();
            string[,] table = bycolumns ? new string[2, rows.Length] : new string[rows.Length, 2];
            for (int i = 0; i < rows.Length; i++)
            {
                for (int k = 0; k < 2; k++)
                {
                    if (bycolumns) table[k, i] = rows[i][k].Trim(); else table[i, k] = rows[i][k].Trim();
                }
            }
            return table;
        }

        private void BtStart_Click(object sender, EventArgs e)
        {
            if (LbStations.SelectedIndex < 0 || !TbModuleID.Text.All(char.IsDigit) || TbModuleID.Text == "")
            {
                LbWork.Text = "Vyberte stanici a zadejte číslo výrobku (PN).";
                return;
            }
            UzivatelID = TbUzivatelID.Text;
            uzivatelJmeno = TbUzivatelJmeno.Text;
            polozkaobjednavkyID = TbPolozka.Text;
            moduleID = TbModuleID.Text;
            moduleNAME = TbModuleName.Text;
            reklamacevc = TbReklamace.Text;
            reclamationmode = reklamacevc != "";
            manualstart = CbManualStart.Checked;
            StopOnError = CbStopOnError.Checked;
            work = "";
            returnvalue = 0;
            Type station = stations[LbStations.SelectedIndex];
            string savedata = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "savedata", station.Name + ".txt");
            SAVEDATA = (File.Exists(savedata) ? File.ReadAllLines(savedata) : new string[0]).Concat(new string[24].Select(s => "")).ToArray();
            try
            {
                using (Form form = (Form)Activator.CreateInstance(station))
                {
                    form.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.InnerException ?? ex).Message, station.Name);
            }
            LbWork.Text = work == "mechanical" ? "Deska pokračuje na mechanickou výrobu." : "";
        }
    }
}
