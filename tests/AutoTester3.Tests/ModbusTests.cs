/*
 * The serial link to the fixture: Modbus_Poll_CS.modbus against the fixture stand-in (stubs/Fixture,
 * started with its up.sh in a temporary working folder; its Modbus TCP on 127.0.0.1:502, where the stations
 * connect) and against a device whose replies are broken.
 * Needs the serial shim preloaded (tests/run.sh).
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using Modbus_Poll_CS;

public sealed class FixtureStandIn : IDisposable
{
    public readonly string Run = RunFolder();

    public FixtureStandIn()
    {
        File.WriteAllText(Path.Combine(Run, "fixture.txt"), "");
        try
        {
            Up(Run, "Fixture"); // fails if 127.0.0.1:502 is taken
        }
        catch (Exception)
        {
            Dispose();
            throw;
        }
    }

    public modbus Open(string port)
    {
        modbus link = new modbus();
        Assert.True(link.Open(Path.Combine(Run, port), 19200, 8, Parity.None, StopBits.One), link.modbusStatus);
        return link;
    }

    public void SetState(string lines)
    {
        State(Run, "fixture.txt", lines);
        Thread.Sleep(600);
    }

    public void Dispose() => Down(Run);
}

public class ModbusTests : IClassFixture<FixtureStandIn>
{
    private readonly FixtureStandIn fixture;

    public ModbusTests(FixtureStandIn fixture)
    {
        this.fixture = fixture;
    }

    [Fact]
    public void StationHelpersReadBoardPresenceAndWriteTheFixture()
    {
        fixture.SetState("COM3 2 19=30");
        FormA4_CSC form = new FormA4_CSC();
        modbus link = (modbus)Get(form, "MODBUS");
        Assert.True(link.Open(Path.Combine(fixture.Run, "COM3"), 19200, 8, Parity.None, StopBits.One), link.modbusStatus);
        try
        {
            Call(form, "ModbusReadFunction", (byte)2, (ushort)19);
            Assert.Equal(30, ((ushort[])Get(form, "values"))[0]);
            Call(form, "ModbusMaskWriteFunction", (byte)2, (ushort)10, (ushort)0xFFFF, (ushort)0x1234);
            Assert.False(link.writeerror, link.modbusStatus);
            Call(form, "ModbusReadFunction", (byte)2, (ushort)10);
            Assert.Equal(0x1234, ((ushort[])Get(form, "values"))[0]);
            Assert.Contains("COM3 2 10=0x1234", File.ReadAllText(Path.Combine(fixture.Run, "fixture.log")));
        }
        finally
        {
            link.Close();
            form.Dispose();
        }
    }

    [Fact]
    public void TcpStationReadsTheBoardRegister()
    {
        fixture.SetState("TCP 1 0=485");
        UseSettings("BoardIP", "127.0.0.1");
        using (FormE1_IEI001 form = new FormE1_IEI001())
        {
            Call(form, "ModbusTCPReadFunction", (byte)1, (ushort)0);
            Assert.Equal(485, ((ushort[])Get(form, "values"))[0]);
        }
    }

    [Fact]
    public void MaskWriteChangesOnlyTheMaskedBits()
    {
        modbus link = fixture.Open("COM3");
        TextBox log = new TextBox();
        ushort[] values = new ushort[1];
        link.WriteFunction(1, 5, 0xA5A5, log);
        link.MaskWriteFunction(1, 5, 0x0FF0, 0x0A50, log);
        link.ReadFunction(1, 5, log, ref values);
        link.Close();
        Assert.Equal(0xAA55, values[0]);
        Assert.False(link.writeerror);
        Assert.Equal("", log.Text);
    }

    [Fact]
    public void NoReplyOrClosedPortSetsTheErrorFlagsWithAStatus()
    {
        modbus link = fixture.Open("COM3");
        TextBox log = new TextBox();
        ushort[] values = { 7 };
        link.ReadFunction(9, 1, log, ref values); // no unit 9 on the bus
        Assert.True(link.readerror);
        Assert.Contains("Timeout", link.modbusStatus);
        Assert.Contains("MODBUS READ ERROR", log.Text);
        link.MaskWriteFunction(9, 1, 1, 1, log);
        Assert.True(link.writeerror);
        link.Close();
        link.SendFc16(1, 0, 1, values);
        Assert.True(link.writeerror);
        Assert.Contains("Serial port not open", link.modbusStatus);
        new modbus().Close();
    }

    [Fact]
    public void WrongCrcSetsTheErrorFlags()
    {
        string bad = Path.Combine(fixture.Run, "BAD");
        Process socat = Process.Start("socat", "pty,raw,echo=0,link=" + bad + " pty,raw,echo=0,link=" + bad + ".dev");
        try
        {
            while (!File.Exists(bad + ".dev"))
                Thread.Sleep(50);
            SerialPort device = new SerialPort(bad + ".dev") { ReadTimeout = 3000 };
            device.Open();
            Thread answer = new Thread(() =>
            {
                byte[] request = new byte[11];
                try
                {
                    for (int k = 0; k < 2; k++)
                    {
                        int n = 0;
                        while (n < 8 || request[1] == 16 && n < 11)
                            n += device.Read(request, n, (request[1] == 16 ? 11 : 8) - n);
                        byte[] reply = request[1] == 3 ? new byte[] { 1, 3, 2, 0, 5, 0, 0 } : new byte[] { 1, 16, 0, 0, 0, 1, 0, 0 };
                        device.Write(reply, 0, reply.Length);
                    }
                }
                catch (TimeoutException) { }
            });
            answer.Start();
            modbus link = new modbus();
            Assert.True(link.Open(bad, 19200, 8, Parity.None, StopBits.One), link.modbusStatus);
            ushort[] values = { 7 };
            link.SendFc3(1, 0, 1, ref values);
            Assert.True(link.readerror);
            Assert.Contains("CRC", link.modbusStatus);
            Assert.Equal(7, values[0]);
            link.SendFc16(1, 0, 1, values);
            Assert.True(link.writeerror);
            Assert.Contains("CRC", link.modbusStatus);
            link.Close();
            answer.Join();
            device.Close();
        }
        finally
        {
            socat.Kill();
        }
    }
}
