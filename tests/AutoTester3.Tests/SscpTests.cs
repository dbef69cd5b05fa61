using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ESG.Drivers.SSCP;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;

// The PLC under test as the SSCP stations drive it: the stations' calls in their order, and their own
// WaitForState helpers, which have no timeout (a state never reached would hang the station).
public class SscpTests
{
    const byte plcAddr = 1;

    // A fresh board at the stations' address, connected and logged in as the stations do.
    internal static SharkTcpClient Connect()
    {
        PlcDevice.Devices["192.168.1.10:12346"] = new PlcDevice { Accounts = { ["admin"] = "rw" } };
        var client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120));
        client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
        client.Login(plcAddr, "admin", "rw", "", 10);
        return client;
    }

    // Calls the station's own WaitForState(client, plcAddr, states...) and fails instead of hanging.
    static void WaitForState(Type station, SharkTcpClient client, params EvaluatorState[] states)
    {
        var form = FormatterServices.GetUninitializedObject(station);
        GC.SuppressFinalize(form);
        var wait = station.GetMethods().Single(m => m.Name == "WaitForState" && m.GetParameters().Length == 2 + states.Length);
        var args = new object[] { client, plcAddr }.Concat(states.Cast<object>()).ToArray();
        Assert.True(Task.Run(() => wait.Invoke(form, args)).Wait(5000), "WaitForState " + string.Join("/", states) + " hangs");
    }

    static void SendProject(SharkTcpClient client, byte[] image)
    {
        using (var stream = new MemoryStream(image))
            Assert.True(client.SendData(plcAddr, stream, "/sys/sexm", (uint)stream.Length, DateTime.UtcNow));
    }

    // Such a board with its test project running, as the stations' peripheral tests expect it.
    internal static SharkTcpClient Running()
    {
        var client = Connect();
        SendProject(client, new byte[] { 1 });
        client.AcceptNewImage(plcAddr, false, true);
        client.StartPlcApplication(plcAddr, RunMode.StartFromScratch, false, false);
        return client;
    }

    [Fact]
    public void LoadProject_LoginStopLoadAcceptStart_ReachesRunning()
    {
        var client = Connect();
        Assert.Throws<UnauthorizedAccessException>(() => client.Login(plcAddr, "admin", "wrong", "", 10));
        Assert.Throws<UnauthorizedAccessException>(() => client.StopPlcApplication(plcAddr));
        client.Login(plcAddr, "admin", "rw", "", 10);

        client.StopPlcApplication(plcAddr);
        WaitForState(typeof(FormD1_PLCDPS), client, EvaluatorState.Stopped, EvaluatorState.Booting);
        SendProject(client, new byte[] { 1, 2, 3 });
        Assert.True(client.AcceptNewImage(plcAddr, false, true));
        WaitForState(typeof(FormD1_PLCDPS), client, EvaluatorState.Stopped);
        client.StartPlcApplication(plcAddr, RunMode.StartFromScratch, false, false);
        WaitForState(typeof(FormD1_PLCDPS), client, EvaluatorState.Running);
        client.CreateBootProject(plcAddr, 0);
        Assert.Equal(new byte[] { 1, 2, 3 }, PlcDevice.Devices["192.168.1.10:12346"].BootImage);
    }

    // The stations name the same states differently; each must reach the one it waits for.
    [Theory]
    [InlineData(typeof(FormA13_DMINI), EvaluatorState.Halted, RunMode.Commissioning, EvaluatorState.Commissioning)]
    [InlineData(typeof(FormE1_DMIDI), EvaluatorState.Config, RunMode.Commission, EvaluatorState.RunCommission)]
    [InlineData(typeof(FormE3_HLxxx), EvaluatorState.Stopped, RunMode.Commissioning, EvaluatorState.RunInSimulation)]
    [InlineData(typeof(FormD1_PLCDPSEXTRAM), EvaluatorState.PlcApplicationStopped, RunMode.Run, EvaluatorState.PlcApplicationRunning)]
    [InlineData(typeof(FormE1_mark125), EvaluatorState.NotLoadedPausedFlowchartErrors, null, EvaluatorState.PlcRunning)]
    public void StopAndStart_ReachTheStatesEachStationWaitsFor(Type station, EvaluatorState stopped, RunMode? mode, EvaluatorState running)
    {
        var client = Connect();
        SendProject(client, new byte[] { 7 });
        client.AcceptNewImage(plcAddr, false, true);
        client.StopPlcApplication(plcAddr);
        WaitForState(station, client, stopped);
        if (mode == null)
            client.StartPlcApplication(plcAddr);
        else
            client.StartPlcApplication(plcAddr, mode.Value, false, false);
        WaitForState(station, client, running);
    }

    [Fact]
    public void Mark125_FailedWebUploadTheOperatorClosesIsAnError()
    {
        Connect();
        FormStart.FW = new string[,] { { "U1", "", Path.Combine(Path.GetTempPath(), "no-such-fw") + "/", "1", "", "" } };
        using (var station = new FormE1_mark125())
        using (Operator(() => { foreach (Form f in Application.OpenForms.OfType<FormWhatDoNext>().ToList()) f.Close(); }))
        {
            Call(station, "UploadWEB", new TreeNode());
            Assert.True((bool)Get(station, "error"));
        }
    }

    // PLCDPS's peripheral test on a fixture whose result register cannot be read: the buffer still holds the
    // power-on value of the step before, which is no result code; the board must fail.
    [Fact]
    public void PLCDPS_PeripheralTestWhoseResultIsNotReadIsAnError()
    {
        new FormStart().Dispose();
        using (var station = new FormD1_PLCDPS())
        using (Operator(ThirdButton))
        {
            ((Modbus_Poll_CS.modbus)Get(station, "MODBUS")).Close(); // the master module does not answer
            Put(station, "client", Running());
            Call(station, "ModbusMaskWriteFunction", (byte)1, (ushort)9, (ushort)0xFF, (ushort)0x11);
            Call(station, "TestPeriferiibezram", new TreeNode());
            Assert.True((bool)Get(station, "error"));
        }
    }

    [Fact]
    public void SetMacAddress_DiscoveryOnEveryInterfaceFindsTheBoardWithIt()
    {
        var client = Connect();
        string mac = "0A1B2C3D4E5F";
        Assert.True(client.SetMacAddress(plcAddr, ulong.Parse(mac, NumberStyles.AllowHexSpecifier)));

        var addresses = (List<IPAddress>)typeof(FormA13_DMINI).GetMethod("GetLocalAddresses", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        List<PlcBasicInfo> plcs = null;
        foreach (var address in addresses)
        {
            var udpClient = new SharkUdpClient(1500, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000));
            udpClient.Connect(new UdpConnectionParameters("", 8010, address.ToString(), 0));
            plcs = udpClient.GetDevices("admin", "rw", plcs, CancellationToken.None);
            udpClient.Disconnect();
        }
        Assert.Contains(plcs, p => (p.EndPoint?.ToString() ?? "").Contains("192.168.1.10")
                                   && p.SerialNumber.ToString("x").PadLeft(16, '0').Contains(mac.ToLower()));
    }
}
