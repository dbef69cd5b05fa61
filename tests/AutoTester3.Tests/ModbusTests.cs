/*
 * The serial link to the fixture: Modbus_Poll_CS.modbus against the fixture stand-in (stubs/Fixture,
 * started with its up.sh in a temporary working folder; its Modbus TCP on 127.0.0.1:502, where the stations
 * connect), as the stations' own Modbus helpers use it.
 * Needs the serial shim preloaded (tests/run.sh).
 */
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
}
