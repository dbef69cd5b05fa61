/*
 * Group 7's stations (the W-series radio boards W1_*, W2_*, W3_* and W12_UI31x): the steps that rest on the radio
 * board's UCA firmware stand-in (stubs/BoardSerial/uca.py) and on what it shares with the fixture: the fixture's
 * writes driving the board's inputs, the board's outputs sensed by the fixture. The fixture and the board's serial
 * stand-in run with their up.sh in one temporary working folder; needs the serial shim preloaded (tests/run.sh).
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AutoTester3;
using Xunit;

public sealed class Group7StandIns : IDisposable
{
    public readonly string Run = Path.Combine(Path.GetTempPath(), "at3-g7-" + Guid.NewGuid().ToString("N"));

    public Group7StandIns()
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "AutoTester3.csproj")))
            root = Path.GetDirectoryName(root);
        Directory.CreateDirectory(Run);
        File.WriteAllText(Path.Combine(Run, "fixture.txt"), "");
        File.WriteAllText(Path.Combine(Run, "boardserial.txt"), string.Join("\n", "port;COM10;uca", "uca.echo;1", "uca.dali;OK",
            "uca.silent;", "uca.inputs;COM3 2 10", "uca.V;8,4,8,4,0,0,0", "uca.outputs;COM3 2 17", "uca.temperature;23.50",
            "uca.A;A T_int [C]: ---   T: {temperature:>5} RH%: {humidity:>5} CO2: {co2:>4}") + "\n");
        foreach (string part in new[] { "Fixture", "BoardSerial" })
        {
            var up = new ProcessStartInfo("bash", Path.Combine(root, "stubs", part, "up.sh")) { UseShellExecute = false, WorkingDirectory = Run };
            up.EnvironmentVariables["STUBS"] = Path.Combine(root, "stubs");
            up.EnvironmentVariables["RUN"] = Run;
            using (Process p = Process.Start(up))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception("stubs/" + part + "/up.sh failed (is 127.0.0.1:502 taken?)");
            }
        }
    }

    // Changes one key of the board's state, as the operator edits boardserial.txt.
    public void Board(string key, string value)
    {
        string file = Path.Combine(Run, "boardserial.txt");
        File.WriteAllLines(file, File.ReadAllLines(file).Where(l => !l.StartsWith(key + ";")).Concat(new[] { key + ";" + value }));
    }

    public void Dispose()
    {
        foreach (string pid in File.ReadAllLines(Path.Combine(Run, "standins.pids")))
            try { Process.GetProcessById(int.Parse(pid)).Kill(); } catch (Exception) { }
        Directory.Delete(Run, true);
    }
}

[Collection("FormStart")]
public class Stations7Tests : IClassFixture<Group7StandIns>, IDisposable
{
    readonly Group7StandIns standins;
    readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

    public Stations7Tests(Group7StandIns standins)
    {
        this.standins = standins;
        DialogsTests.UseSettings("STLinkport", Path.Combine(standins.Run, "COM10"), "MasterCOM", Path.Combine(standins.Run, "COM3"),
            "MasterBaudrate", "19200");
        Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ"); // as Program.Main runs the stations
    }

    readonly System.Collections.Generic.List<Form> stations = new System.Collections.Generic.List<Form>();

    // The stations open their links in the constructor and close them when their window closes; here they are shut.
    public void Dispose()
    {
        Thread.CurrentThread.CurrentCulture = culture;
        foreach (Form station in stations)
        {
            ((System.IO.Ports.SerialPort)Field(station, "STLinkport").GetValue(station)).Close();
            ((Modbus_Poll_CS.modbus)Field(station, "MODBUSMASTER").GetValue(station)).Close();
        }
    }

    static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

    static FieldInfo Field(object target, string name) => target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

    // A failed step shows no error dialog when the board has already failed; the step's own result is then read.
    T Station<T>() where T : Form, new()
    {
        T station = new T();
        Field(station, "error").SetValue(station, true);
        stations.Add(station);
        return station;
    }

    static object Uca(Form station, string function) => Enum.Parse(station.GetType().GetNestedType("UCA_FC", BindingFlags.NonPublic), function);

    [Fact]
    public void W1_W100_CalibrationWriteGetsTheBoardsEchoAndAnswer()
    {
        using (var station = Station<FormW1_W100>())
            Assert.Equal("C31\r\nC 31\r\n", Call(station, "function_UCA", Uca(station, "WriteRFCal"), "31"));
    }

    [Fact]
    public void W1_WFC_CalibrationWriteTakesTheEchoAloneOfItsFirmware()
    {
        standins.Board("uca.silent", "C");
        try
        {
            using (var station = Station<FormW1_WFC>())
            {
                Field(station, "calibrationfinal").SetValue(station, 31);
                Assert.True((bool)Call(station, "TestWriteRFcalibration", new TreeNode()));
            }
        }
        finally { standins.Board("uca.silent", ""); }
    }

    [Fact]
    public void W1_WDALI01_DaliStepReadsTheBusTheBoardFinds()
    {
        using (var station = Station<FormW1_WDALI01>())
            Assert.True((bool)Call(station, "TestDALI", new TreeNode()));
    }

    [Fact]
    public void W1_WIN401_InputTestSeesTheInputsTheFixtureDrives()
    {
        using (var station = Station<FormW1_WIN401>())
        {
            Call(station, "TestInputs", new TreeNode());
            string log = ((TextBox)Field(station, "TbLog").GetValue(station)).Text;
            Assert.Contains("Vstup 1 a 3 OK", log);
            Assert.Contains("vstup 2 a 4 OK", log);
        }
    }

    [Fact]
    public void W2_WOUT_OutputTestSeesTheBoardsOutputsInTheFixture()
    {
        using (var station = Station<FormW2_WOUT>())
            Assert.True((bool)Call(station, "TestDO", new TreeNode()));
    }

    [Fact]
    public void W3_WRUxxx_TemperatureStepReadsTheBoardsMeasuredValues()
    {
        using (var station = Station<FormW3_WRUxxx>())
        {
            var node = new TreeNode();
            Call(station, "TestTemperature", node);
            Assert.Equal(Color.LightGreen, node.BackColor);
        }
    }
}
