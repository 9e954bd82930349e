/*
 * Checks two serial framings against literal frames. The first is ZaldedorProtocol's '@'-led ASCII
 * frame, which ends in a carriage return. The second is Modbus RTU and ASCII, packed and parsed by
 * one shared ModbusProtocol instance. Each test compares packed or unpacked results byte for byte,
 * so any change to framing, checksums or error reporting shows up as a mismatch here.
 */
using System.Text;
using DX100Interface;
using Xunit;
using static DX100Interface.ModbusProtocol;

public class ZaldedorProtocolTests
{
    static byte[] A(string s) => Encoding.ASCII.GetBytes(s);

    [Fact]
    public void PackAddsBccOfTheDataOnlyWhenAsked()
    {
        // F8 is the two's complement of the data byte sum: 00+00+00+02+01+05 = 8 and 0x100 − 8 =
        // 0xF8. With false, no check digits are appended.
        Assert.Equal("@01WEE000000020105F8\r", ZaldedorProtocol.zaldedorPack("01", "WEE", "00000002" + "0105", true));
        Assert.Equal("@0ARDIH\r", ZaldedorProtocol.zaldedorPack("0A", "RDIH", "", false));
    }

    [Fact]
    public void UnpackGivesThePayloadOfAnAcceptedReplyOnly()
    {
        Assert.Equal(A("00A5"), ZaldedorProtocol.zaldedorUnpack(A("@015500A5\r")));
        Assert.Empty(ZaldedorProtocol.zaldedorUnpack(A("@0155\r")));
        Assert.Null(ZaldedorProtocol.zaldedorUnpack(A("@0180\r")));
        // Each frame breaks one rule: no '@', no CR, too short, non-hex station, non-hex reply
        // code.
        foreach (string bad in new[] { "015500A5\r", "@015500A5", "@01\r", "@0G55\r", "@01X5\r" })
            Assert.Null(ZaldedorProtocol.zaldedorUnpack(A(bad)));
        Assert.Null(ZaldedorProtocol.zaldedorUnpack(null));
    }

    [Fact]
    public void GetDataTellsEachOutcome()
    {
        byte[] data = null;
        // Expected results are -1 for bad framing and the reply code itself for 80, or for 55 with
        // no data. A failed check byte gives 0 and leaves data null. A good one gives 1, with data
        // holding the payload plus check byte; FD fits because 0x100 − (01+02) = 0xFD.
        Assert.Equal(-1, ZaldedorProtocol.zaldedorGetData(A("0155\r"), ref data));
        Assert.Equal(0x80, ZaldedorProtocol.zaldedorGetData(A("@0180\r"), ref data));
        Assert.Equal(0x55, ZaldedorProtocol.zaldedorGetData(A("@0155\r"), ref data));
        Assert.Equal(0, ZaldedorProtocol.zaldedorGetData(A("@01550102FE\r"), ref data));
        Assert.Null(data);
        Assert.Equal(1, ZaldedorProtocol.zaldedorGetData(A("@01550102FD\r"), ref data));
        Assert.Equal(A("0102FD"), data);
    }
}

public class ModbusProtocolTests
{
    readonly ModbusProtocol mb = new ModbusProtocol();
    static MODBUS_FRAME Reply() => new MODBUS_FRAME(MODBUS_OP_MODE.SLAVE);
    static byte[] A(string s) => Encoding.ASCII.GetBytes(s);

    [Fact]
    public void PacksReadAndMultiWriteRequests()
    {
        var read = new MODBUS_FRAME(MODBUS_OP_MODE.SLAVE, 1, MODBUS_FUNCTION.READ_HOLDING, 0, 10);
        Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 0x0A, 0xC5, 0xCD }, mb.packModbusRTU(read));
        // F2 is the LRC: 01+03+00+00+00+0A = 0x0E and 0x100 − 0x0E = 0xF2.
        Assert.Equal(A(":01030000000AF2\r\n"), mb.packModbusASCII(read));
        var write = new MODBUS_FRAME(MODBUS_OP_MODE.SLAVE, 1, MODBUS_FUNCTION.FORCE_MULTI_COIL, 0, 16, new byte[] { 0x34, 0x12 });
        Assert.Equal(new byte[] { 1, 0x0F, 0, 0, 0, 0x10, 2, 0x34, 0x12, 0x74, 0xED }, mb.packModbusRTU(write));
        write = new MODBUS_FRAME(MODBUS_OP_MODE.SLAVE, 1, MODBUS_FUNCTION.FORCE_MULTI_COIL, 0, 16, new byte[] { 0x34, 0x12 });
        Assert.Equal(A(":010F0000001002341298\r\n"), mb.packModbusASCII(write));
    }

    [Fact]
    public void UnpacksRtuRepliesAndChecksTheCrc()
    {
        var fra = Reply();
        mb.unpackModbusRTU(ref fra, new byte[] { 1, 3, 2, 0, 0x0A, 0x38, 0x43 });
        Assert.Equal(MODBUS_FRAME_ERR.NO_ERROR, fra.err);
        Assert.Equal(new byte[] { 0, 0x0A }, fra.ret_data);

        fra = Reply();
        mb.unpackModbusRTU(ref fra, new byte[] { 1, 3, 2, 0, 0x0B, 0x38, 0x43 });
        Assert.Equal(MODBUS_FRAME_ERR.CHK_ERROR, fra.err);

        fra = Reply();
        // An exception reply parses without error: function keeps its set high bit (0x83) and the
        // code lands in exceptionCode.
        mb.unpackModbusRTU(ref fra, new byte[] { 1, 0x83, 2, 0xC0, 0xF1 });
        Assert.Equal(MODBUS_FRAME_ERR.NO_ERROR, fra.err);
        Assert.Equal(0x83, (int)fra.function);
        Assert.Equal(2, fra.exceptionCode);
    }

    [Fact]
    public void UnpacksAsciiRepliesAndChecksLrcAndFraming()
    {
        var fra = Reply();
        mb.unpackModbusASCII(ref fra, A(":010302000AF0\r\n"));
        Assert.Equal(MODBUS_FRAME_ERR.NO_ERROR, fra.err);
        Assert.Equal(new byte[] { 0, 0x0A }, fra.ret_data);

        // The same frame object is reused, so each call must overwrite err from the previous one.
        mb.unpackModbusASCII(ref fra, A(":010302000AF1\r\n"));
        Assert.Equal(MODBUS_FRAME_ERR.CHK_ERROR, fra.err);
        foreach (string bad in new[] { ":0103\r\n", "0103020A00AF0\r\n", ":010302000AF0\n\r" })
        {
            mb.unpackModbusASCII(ref fra, A(bad));
            Assert.Equal(MODBUS_FRAME_ERR.FRAME_ERROR, fra.err);
        }
    }
}
