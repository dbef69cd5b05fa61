/*
 * Group 6's stations (R21 BEGW, R22 HLxxx, R23 2MRADIO, R25 SGIM, R2 KSC500, R3 WKEY, R3 WUSB, R5 UT090): the steps
 * that rest on what the board's serial stand-in (stubs/BoardSerial) gained for them: the operator's key presses of
 * the WKEY radio key (uca.keys) and the UT090 transmitter's service console (ut090.py). The stand-in runs with its
 * up.sh in a temporary working folder; needs the serial shim preloaded (tests/run.sh).
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AutoTester3;
using Xunit;

[Collection("FormStart")]
public class Stations6Tests : IDisposable
{
    readonly string run = Path.Combine(Path.GetTempPath(), "at3-g6-" + Guid.NewGuid().ToString("N"));
    readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

    // the stations read decimal commas, as in the program (Program.Main)
    public Stations6Tests() => Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");

    void StartBoard(params string[] state)
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "AutoTester3.csproj")))
            root = Path.GetDirectoryName(root);
        Directory.CreateDirectory(run);
        File.WriteAllText(Path.Combine(run, "boardserial.txt"), string.Join("\n", state) + "\n");
        File.WriteAllText(Path.Combine(run, "fixture.log"), "");
        var up = new ProcessStartInfo("bash", Path.Combine(root, "stubs", "BoardSerial", "up.sh")) { UseShellExecute = false, WorkingDirectory = run };
        up.EnvironmentVariables["STUBS"] = Path.Combine(root, "stubs");
        up.EnvironmentVariables["RUN"] = run;
        using (Process p = Process.Start(up))
            p.WaitForExit();
        // the WKEY opens the fixture's master module too, which it never uses: none here
        DialogsTests.UseSettings("STLinkport", Path.Combine(run, "COM10"), "MasterCOM", Path.Combine(run, "COM3"), "MasterBaudrate", "19200");
    }

    public void Dispose()
    {
        Thread.CurrentThread.CurrentCulture = culture;
        foreach (string pid in File.ReadAllLines(Path.Combine(run, "standins.pids")))
            try { Process.GetProcessById(int.Parse(pid)).Kill(); } catch (Exception) { }
        Directory.Delete(run, true);
    }

    static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

    static FieldInfo Field(object target, string name) => target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

    [Fact]
    public void R3_WKEY_KeyTestSeesTheFourKeysTheOperatorPresses()
    {
        StartBoard("port;COM10;uca", "uca.echo;1", "uca.V;0,0,0,0,0");
        using (var station = new FormR3_WKEY())
        using (var operator_ = new System.Windows.Forms.Timer { Interval = 300 })
        {
            Field(station, "error").SetValue(station, true); // keeps ShowError's dialog away
            int ticks = 0;
            // The operator presses the keys once asked to; after 10 s he gives up with "Nefunguje".
            operator_.Tick += (s, e) =>
            {
                if (++ticks == 1) File.AppendAllText(Path.Combine(run, "boardserial.txt"), "uca.keys;1 2 3 4\n");
                if (ticks == 33) FormStart.returnvalue = 1;
            };
            operator_.Start();
            var node = new TreeNode();
            Call(station, "TestKeys", node);
            ((SerialPort)Field(station, "STLinkport").GetValue(station)).Close();
            Assert.Equal(Color.LightGreen, node.BackColor);
        }
    }

    [Fact]
    public void R5_UT090_SensorTestReadsTheTransmittersValues()
    {
        StartBoard("port;COM10;ut090", "ut090.boot;CO2 FOUND", "ut090.temperature;23.50", "ut090.humidity;45.20", "ut090.co2;1200");
        using (var station = new FormR5_UT090())
        {
            Field(station, "error").SetValue(station, true); // keeps ShowError's dialog away
            Call(station, "OpenCommunicationwithmodule");
            var port = (SerialPort)Field(station, "STLinkport").GetValue(station);
            // The fixture powers the board (its log of register writes), which greets as the FW step expects.
            File.AppendAllText(Path.Combine(run, "fixture.log"), "COM3 1 9=0x0001\n");
            Thread.Sleep(1000);
            Assert.Contains("CO2 FOUND", port.ReadExisting());
            var node = new TreeNode();
            Call(station, "TestSensor", node);
            port.Close();
            Assert.Equal(Color.LightGreen, node.BackColor);
            Assert.Contains("CO2 sensoru: 1200", ((TextBox)Field(station, "TbLog").GetValue(station)).Text);
        }
    }
}
