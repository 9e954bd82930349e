/*
 * xUnit tests that run DI100, DO100, DIO100 and DX100_IF against a DX100Device through Bench,
 * mostly once for each of protocols 0, 1 and 2. Each test starts one job with a callback, waits
 * for its report, then checks the report's state and the fields the module object filled in.
 * Several tests read back through a second object or through the device's own fields. A check then
 * rests on what reached the device, not on values the writer kept locally. The DX100_IF tests
 * cover timeouts, a cut-short reply, a closed port, the debug log and error replies.
 */
using System.IO.Ports;
using System.Linq;
using System.Text;
using DX100Interface;
using Xunit;
using static DX100Interface.clsReport;

public class DI100Tests
{
    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void ReadDIGivesTheDeviceInputs(int protocol)
    {
        using var bench = new Bench(protocol, "DI100", 0x8000000F);
        var di = new DI100(bench.Dxif);
        var rep = bench.Run(cbf => di.ReadDI(1, cbf));
        Assert.Equal(enmState.Complete, rep.State);
        Assert.Equal(0x8000000Fu, di.di_val);
        // 0x8000000F has bits 0 to 3 and bit 31 set and bit 4 clear, which gives 1, 0, 1.
        Assert.Equal(new[] { 1, 0, 1 }, new[] { di.GetDI(0), di.GetDI(4), di.GetDI(31) });
    }
}

public class DO100Tests
{
    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void ReadDOGivesTheDeviceOutputs(int protocol)
    {
        using var bench = new Bench(protocol, "DO100");
        bench.Device.Outputs = 0x80A5;
        var dout = new DO100(bench.Dxif);
        Assert.Equal(enmState.Complete, bench.Run(cbf => dout.ReadDO(1, cbf)).State);
        Assert.Equal(0x80A5u, dout.do_val);
        // 0x80A5 is binary 1000 0000 1010 0101, so bit 0 is 1, bit 1 is 0 and bit 15 is 1.
        Assert.Equal(new[] { 1, 0, 1 }, new[] { dout.GetDO(0), dout.GetDO(1), dout.GetDO(15) });
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void WriteDOsSetsAllSixteenOutputs(int protocol)
    {
        using var bench = new Bench(protocol, "DO100");
        var dout = new DO100(bench.Dxif);
        Assert.Equal(enmState.Complete, bench.Run(cbf => dout.WriteDOs(1, cbf, 0x1234)).State);
        Assert.Equal(0x1234u, dout.do_val);
        // A fresh object does the read-back, so the 0x1234 checked next comes from the device and
        // not from dout's do_val.
        var check = new DO100(bench.Dxif);
        bench.Run(cbf => check.ReadDO(1, cbf));
        Assert.Equal(0x1234u, check.do_val);
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void WriteDOSetsOnlyItsChannel(int protocol)
    {
        using var bench = new Bench(protocol, "DO100");
        bench.Device.Outputs = 0x1234;
        var dout = new DO100(bench.Dxif);
        Assert.Equal(enmState.Complete, bench.Run(cbf => dout.WriteDO(1, cbf, 3, 1)).State);
        Assert.Equal(1, dout.GetDO(3));
        bench.Run(cbf => dout.ReadDO(1, cbf));
        // The device started at 0x1234; setting channel 3 adds 0x8, giving 0x123C. Clearing
        // channel 2 next removes 0x4, giving the 0x1238 checked on the device itself.
        Assert.Equal(0x123Cu, dout.do_val);
        bench.Run(cbf => dout.WriteDO(1, cbf, 2, 0));
        Assert.Equal(0x1238u, bench.Device.Outputs);
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void WriteModeThenReadModeGivesModeAndHoldTimes(int protocol)
    {
        using var bench = new Bench(protocol, "DO100");
        byte[] ht = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        var dout = new DO100(bench.Dxif);
        Assert.Equal(enmState.Complete, bench.Run(cbf => dout.WriteMode(1, cbf, 0x0105, ht)).State);
        var check = new DO100(bench.Dxif);
        Assert.Equal(enmState.Complete, bench.Run(cbf => check.ReadMode(1, cbf)).State);
        Assert.Equal(0x0105u, check.do_mode);
        // Mode 0x0105 has bits 0, 2 and 8 set, so channels 0 and 8 read 1 and channel 1 reads 0.
        Assert.Equal(new[] { 1, 0, 1 }, new[] { check.GetDOMode(0), check.GetDOMode(1), check.GetDOMode(8) });
        Assert.Equal(ht.Select(b => (int)b), Enumerable.Range(0, 16).Select(check.GetHT));
    }
}

public class DIO100Tests
{
    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void ReadDIOGivesInputsThenOutputs(int protocol)
    {
        // fullSetPort makes Bench use the SetPort overload that takes data bits, parity and stop
        // bits, so the DIO100 tests also exercise that overload.
        using var bench = new Bench(protocol, "DIO100", 0xA5C3, fullSetPort: true);
        bench.Device.Outputs = 0x81;
        var dio = new DIO100(bench.Dxif);
        Assert.Equal(enmState.Complete, bench.Run(cbf => dio.ReadDIO(1, cbf)).State);
        Assert.Equal(0xA5C3u, dio.di_val);
        Assert.Equal(0x81u, dio.do_val);
        // Inputs 0xA5C3 have bits 0 and 15 set and bit 2 clear. Outputs 0x81 have bit 7 set and
        // bit 6 clear.
        Assert.Equal(new[] { 1, 0, 1, 1, 0 }, new[] { dio.GetDI(0), dio.GetDI(2), dio.GetDI(15), dio.GetDO(7), dio.GetDO(6) });
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void WriteDOsAndWriteDOSetTheOutputs(int protocol)
    {
        using var bench = new Bench(protocol, "DIO100", fullSetPort: true);
        var dio = new DIO100(bench.Dxif);
        Assert.Equal(enmState.Complete, bench.Run(cbf => dio.WriteDOs(1, cbf, 0x81)).State);
        Assert.Equal(0x81u, bench.Device.Outputs);
        Assert.Equal(enmState.Complete, bench.Run(cbf => dio.WriteDO(1, cbf, 2, 1)).State);
        var check = new DIO100(bench.Dxif);
        bench.Run(cbf => check.ReadDIO(1, cbf));
        // 0x81 with channel 2 set becomes 0x85. Both a fresh read and the writer's own do_val must
        // show it.
        Assert.Equal(0x85u, check.do_val);
        Assert.Equal(0x85u, dio.do_val);
    }

    [Theory, InlineData(0), InlineData(1), InlineData(2)]
    public void WriteModeThenReadModeGivesModeAndHoldTimes(int protocol)
    {
        using var bench = new Bench(protocol, "DIO100", fullSetPort: true);
        var dio = new DIO100(bench.Dxif);
        // Descending hold times make a swapped or shifted order show up in the read-back.
        Assert.Equal(enmState.Complete, bench.Run(cbf => dio.WriteMode(1, cbf, 0x05, new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 })).State);
        var check = new DIO100(bench.Dxif);
        Assert.Equal(enmState.Complete, bench.Run(cbf => check.ReadMode(1, cbf)).State);
        Assert.Equal(0x05u, check.do_mode);
        Assert.Equal(new[] { 8, 7, 6, 5, 4, 3, 2, 1 }, Enumerable.Range(0, 8).Select(check.GetHT));
    }
}

public class DX100_IFTests
{
    [Fact]
    public void NoDeviceOrAnotherStationTimesOut()
    {
        // With no model, nothing answers on the other end. The short timeout of 300 keeps the test
        // fast and still yields a Timeout report and log line.
        using (var bench = new Bench(2, null, timeout: 300))
        {
            var rep = bench.Run(cbf => new DI100(bench.Dxif).ReadDI(1, cbf));
            Assert.Equal((enmState.Timeout, enmRegResult.Timeout), (rep.State, rep.Result));
            Assert.Contains("RX:TMO: Timeout: Not Response", bench.Dxif.comm.debug.Last());
        }
        // A device at station 2 ignores requests addressed to station 1, so the outcome is also a
        // timeout.
        using (var bench = new Bench(0, "DI100", station: 2, timeout: 300))
            Assert.Equal(enmState.Timeout, bench.Run(cbf => new DI100(bench.Dxif).ReadDI(1, cbf)).State);
    }

    [Fact]
    public void PartialReplyIsAFrameError()
    {
        using var bench = new Bench(2, null, timeout: 300);
        // The test holds the device end itself and answers by hand, so it can send a reply that
        // stops before its CR.
        using var dev = new SerialPort(bench.Dev, 57600);
        dev.Open();
        var done = new System.Threading.ManualResetEventSlim();
        bench.Dxif.SetReceiveCBF(r => done.Set());
        bench.Dxif.writePort(Encoding.ASCII.GetBytes("@01RDIH\r"));
        dev.Write("@0155");
        Assert.True(done.Wait(5000));
        // The five bytes "@0155" arrive without the closing CR. The report keeps State Timeout but
        // gives Result FrameError, and the log counts those 5 bytes.
        Assert.Equal((enmState.Timeout, enmRegResult.FrameError), (bench.Dxif.rep.State, bench.Dxif.rep.Result));
        Assert.EndsWith("Data Frame Error | IN 5 Bytes\r\n", bench.Dxif.comm.debug.Last());
    }

    [Fact]
    public void ClosedPortReportsTheException()
    {
        using var bench = new Bench(2, "DI100");
        // The port is closed before the job starts, so sending fails and the job reports Error
        // with SystemError.
        bench.Dxif.ClosePort();
        var rep = bench.Run(cbf => new DI100(bench.Dxif).ReadDI(1, cbf));
        Assert.Equal((enmState.Error, enmRegResult.SystemError), (rep.State, rep.Result));
    }

    /// <summary>
    /// The RTU request is station 1, function 2, address 0, quantity 32 plus CRC. Its reply carries
    /// 4 data bytes, lowest input bit first, which hold 0x8000000F. The text reply is the station,
    /// 55 and the same value in hex.
    /// </summary>
    [Theory, InlineData(0, "TX: 01020000002079D2\r\n", "RX: 0102040F000080F956\r\n"), InlineData(2, "TX: @01RDIH\r\n", "RX: @01558000000F\r\n")]
    public void DebugLogsTheExchange(int protocol, string tx, string rx)
    {
        using var bench = new Bench(protocol, "DI100", 0x8000000F);
        bench.Run(cbf => new DI100(bench.Dxif).ReadDI(1, cbf));
        // One exchange gives exactly two log entries, the request first and the reply second.
        Assert.Equal(2, bench.Dxif.comm.debug.Count);
        Assert.EndsWith(" - " + tx, bench.Dxif.comm.debug[0]);
        Assert.EndsWith(" - " + rx, bench.Dxif.comm.debug[1]);
    }

    [Fact]
    public void RefusedTextCommandIsAnError()
    {
        using var bench = new Bench(2, "DI100");
        // A DI100 has no outputs, so the device answers RDOH with the refusal code 80 instead of
        // 55.
        Assert.Equal(enmState.Error, bench.Run(cbf => new DO100(bench.Dxif).ReadDO(1, cbf)).State);
    }

    [Theory, InlineData(0), InlineData(1)]
    public void ModbusExceptionReplyIsAnErrorWithItsCode(int protocol)
    {
        using var bench = new Bench(protocol, "DO100");
        // A DO100 has no inputs, so function 2 gets exception code 2, and the reply's function
        // byte is 0x82, which is 0x02 with 0x80 set.
        var rep = bench.Run(cbf => new DI100(bench.Dxif).ReadDI(1, cbf));
        Assert.Equal(enmState.Error, rep.State);
        Assert.Equal("Modbus Slave return an error. ErrCode=00000082,Exception=2", rep.Message);
    }
}
