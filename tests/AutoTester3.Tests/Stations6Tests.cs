/*
 * Group 6's stations (R21 BEGW, R22 HLxxx, R23 2MRADIO, R25 SGIM, R2 KSC500, R3 WKEY, R3 WUSB, R5 UT090): the steps
 * that rest on what the board's serial stand-in (stubs/BoardSerial) gained for them: the operator's key presses of
 * the WKEY radio key (uca.keys) and the UT090 transmitter's service console (ut090.py). The stand-in runs with its
 * up.sh in a temporary working folder; needs the serial shim preloaded (tests/run.sh).
 */
using System.Drawing;
using System.IO.Ports;
using System.Threading;

public class Stations6Tests : IDisposable
{
    readonly string run = RunFolder();
    readonly StationCulture culture = new StationCulture();

    void StartBoard(params string[] state)
    {
        State(run, "boardserial.txt", state);
        File.WriteAllText(Path.Combine(run, "fixture.log"), "");
        Up(run, "BoardSerial");
        // the WKEY opens the fixture's master module too, which it never uses: none here
        UseSettings("STLinkport", Path.Combine(run, "COM10"), "MasterCOM", Path.Combine(run, "COM3"), "MasterBaudrate", "19200");
    }

    public void Dispose()
    {
        culture.Dispose();
        Down(run);
    }

    [Fact]
    public void R3_WKEY_KeyTestSeesTheFourKeysTheOperatorPresses()
    {
        StartBoard("port;COM10;uca", "uca.echo;1", "uca.V;0,0,0,0,0");
        using (var station = new FormR3_WKEY())
        {
            Put(station, "error", true); // keeps ShowError's dialog away
            int ticks = 0;
            // The operator presses the keys once asked to; after 10 s he gives up with "Nefunguje".
            using (Operator(() =>
            {
                if (++ticks == 1) File.AppendAllText(Path.Combine(run, "boardserial.txt"), "uca.keys;1 2 3 4\n");
                if (ticks == 33) FormStart.returnvalue = 1;
            }, 300))
            {
                var node = new TreeNode();
                Call(station, "TestKeys", node);
                ((SerialPort)Get(station, "STLinkport")).Close();
                Assert.Equal(Color.LightGreen, node.BackColor);
            }
        }
    }

    [Fact]
    public void R5_UT090_SensorTestReadsTheTransmittersValues()
    {
        StartBoard("port;COM10;ut090", "ut090.boot;CO2 FOUND", "ut090.temperature;23.50", "ut090.humidity;45.20", "ut090.co2;1200");
        using (var station = new FormR5_UT090())
        {
            Put(station, "error", true); // keeps ShowError's dialog away
            Call(station, "OpenCommunicationwithmodule");
            var port = (SerialPort)Get(station, "STLinkport");
            // The fixture powers the board (its log of register writes), which greets as the FW step expects.
            File.AppendAllText(Path.Combine(run, "fixture.log"), "COM3 1 9=0x0001\n");
            Thread.Sleep(1000);
            Assert.Contains("CO2 FOUND", port.ReadExisting());
            var node = new TreeNode();
            Call(station, "TestSensor", node);
            port.Close();
            Assert.Equal(Color.LightGreen, node.BackColor);
            Assert.Contains("CO2 sensoru: 1200", Text(station, "TbLog"));
        }
    }
}
