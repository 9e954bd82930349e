/*
 * Pins WisLib's conversion helpers to literal values, covering hex text, checksums, byte order,
 * floats, addresses, times, dates, versions and padding. Calls here that take no order argument
 * expect the low byte first.
 */
using DX100Utilities;
using Xunit;
using static DX100Utilities.WisLib;

public class WisLibTests
{
    const Data_Alignment BE = Data_Alignment.BigEndian, LE = Data_Alignment.LittleEndian;

    [Fact]
    public void HexTextToBytesAndBack()
    {
        Assert.Equal(new byte[] { 0x1F, 0xA0 }, ascii_hexs("1FA0"));
        // An odd trailing digit is dropped.
        Assert.Equal(new byte[] { 0x1F }, ascii_hexs("1FA"));
        Assert.Equal("1FA0", hex_asciis(new byte[] { 0x1F, 0xA0 }));
    }

    [Fact]
    public void Checksums()
    {
        byte[] data = { 1, 2 };
        // 0xFD is the two's complement of the byte sum 1+2 = 3. The width argument widens it to
        // 1–4 bytes, and at 4 bytes 0xFFFFFFFD reads as -3 in an int.
        Assert.Equal(0xFD, checkSum(data, 2));
        Assert.Equal(new[] { 0xFD, 0xFFFD, 0xFFFFFD, -3 }, new[] { checkSum(data, 2, 1), checkSum(data, 2, 2), checkSum(data, 2, 3), checkSum(data, 2, 4) });
        Assert.Equal(0xFD, checkSum("0102"));
        // The lone trailing digit of "010" is ignored, leaving a sum of 1 and so 0xFF.
        Assert.Equal(0xFF, checkSum("010"));
        Assert.Equal(new[] { "FD", "FDFF", "FFFFFFFD", "" }, new[] { checkSum("0102", 1), checkSum("0102", 2), checkSum("0102", 4), checkSum("0102", 3) });
        Assert.Equal(new[] { "00", "FF" }, new[] { checkSum("010", 1), checkSum("010", 3) });
        uint[] words = { 1, 2 };
        Assert.Equal(new[] { 0xFDu, 0xFFFDu, 0xFFFFFDu, 0xFFFFFFFDu }, new[] { checkSum(words, 2, 1), checkSum(words, 2, 2), checkSum(words, 2, 3), checkSum(words, 2, 4) });
    }

    [Fact]
    public void DecimalAndHexTextToNumbers()
    {
        // Decimal by default; a trailing H or a leading 0x means hex, and "12,3" yields 12.
        Assert.Equal(new[] { 165, 31, 31, 165, 12 }, new[] { StrToUInt("165"), StrToUInt("1FH"), StrToUInt("0x1F"), StrToUInt("00a5H"), StrToUInt("12,3") });
        Assert.Equal(new[] { -12, 31, 31, 165 }, new[] { StrToInt("-12"), StrToInt("1FH"), StrToInt("0x1F"), StrToInt("165") });
    }

    [Fact]
    public void HexTextAndIntegersInBothByteOrders()
    {
        // The width comes from the text length and the value is sign-extended, so "FF" and "FFFF"
        // both give -1; an odd length gives 0.
        Assert.Equal(new[] { -1, 127, -1, 0x1234, 0x1234, 0x12345678, 0x12345678, 0 },
            new[] { HexStrToInt("FF", BE), HexStrToInt("7F", LE), HexStrToInt("FFFF", BE), HexStrToInt("1234", BE), HexStrToInt("3412", LE),
                HexStrToInt("12345678", BE), HexStrToInt("78563412", LE), HexStrToInt("123", BE) });
        Assert.Equal(new[] { 255u, 0xFFFFu, 0x1234u, 0x12345678u, 0x12345678u },
            new[] { HexStrToUInt("FF", BE), HexStrToUInt("FFFF", BE), HexStrToUInt("3412", LE), HexStrToUInt("12345678", BE), HexStrToUInt("78563412", LE) });
        // The second argument counts bytes, and 3 gives an empty string; IntStrToHexStr below
        // counts hex digits instead.
        Assert.Equal(new[] { "34", "3412", "1234", "78563412", "12345678", "FFFF", "" },
            new[] { IntToHexStr(0x1234, 1), IntToHexStr(0x1234, 2), IntToHexStr(0x1234, 2, BE), IntToHexStr(0x12345678, 4),
                IntToHexStr(0x12345678, 4, BE), IntToHexStr(-1, 2), IntToHexStr(1, 3) });
        Assert.Equal(new[] { "FF", "3412", "1234", "78563412", "12345678" },
            new[] { IntStrToHexStr("255", 2), IntStrToHexStr("4660", 4), IntStrToHexStr("4660", 4, BE), IntStrToHexStr("305419896", 8),
                IntStrToHexStr("305419896", 8, BE) });
        Assert.Equal(new[] { "3412", "78563412", "EFCDAB8967452301", "123" },
            new[] { ByteSwap("1234"), ByteSwap("12345678"), ByteSwap("0123456789ABCDEF"), ByteSwap("123") });
    }

    [Fact]
    public void FloatsAndDoublesToHexAndBack()
    {
        // -2 as an IEEE 754 single is C0000000, listed low byte first unless BE is given. Empty
        // text gives zero, and hex of the wrong length converts to 0.
        Assert.Equal(new[] { "000000C0", "C0000000", "00000000" }, new[] { FloatToHexStr("-2"), FloatToHexStr("-2", BE), FloatToHexStr("") });
        Assert.Equal(new[] { -2f, -2f, 0f }, new[] { HexStrToFloat("000000C0"), HexStrToFloat("C0000000", BE), HexStrToFloat("C000") });
        Assert.Equal(new[] { "00000000000000C0", "C000000000000000" }, new[] { DoubleToHexStr("-2"), DoubleToHexStr("-2", BE) });
        Assert.Equal(new[] { -2.0, -2.0, 0.0 }, new[] { HexStrToDouble("00000000000000C0"), HexStrToDouble("C000000000000000", BE), HexStrToDouble("C0") });
    }

    [Fact]
    public void AddressesTimesAndDatesToHexAndBack()
    {
        Assert.Equal("C0A8010A", IPV4ToHex("192.168.1.10"));
        Assert.Equal("192.168.1.10", HexStrToIPInt("C0A8010A"));
        Assert.Equal("001A2B3C4D5E", MACToHex("00-1A-2B-3C-4D-5E"));
        Assert.Equal("00-1A-2B-3C-4D-5E", HexStrToMACInt("001A2B3C4D5E"));
        // Each field becomes one byte in written order: 12 = 0C, 34 = 22, 56 = 38.
        Assert.Equal("0C2238", TIMEToHex("12:34:56"));
        Assert.Equal("12:34:56", HexStrToTIME("0C2238"));
        Assert.Equal("180C1F", DATEToHex("24/12/31"));
        Assert.Equal("24/12/31", HexStrToDATE("180C1F"));
        Assert.Equal("12:34:56 24/12/31", HexStrToTIME4(TIME4ToHex("12:34:56 24/12/31")));
        // Seconds, minutes and hours come first, then the three date fields as written.
        Assert.Equal("38220C180C1F", TIME6ToHex("12:34:56 24/12/31"));
        Assert.Equal("12:34:56 24/12/31", HexStrToTIME6("38220C180C1F"));
        // After seconds, minutes and hours come 01 for Mon, 18 = 24 and 0C = 12. The four-digit
        // year follows low byte first (0x07E8 = 2024).
        Assert.Equal("38220C01180CE807", TIME8ToHex("Mon 12:34:56 24/12/2024"));
        Assert.Equal("Mon 12:34:56 24/12/2024", HexStrToTIME8("38220C01180CE807"));
        // Text missing a field, or using a full day name, yields zeros of the full output length.
        Assert.Equal(new[] { "00000000", "000000000000", "00000000", "00000000", "00000000", "000000000000", "0000000000000000" },
            new[] { IPV4ToHex("192.168.1"), MACToHex("00-1A-2B"), TIMEToHex("12:34"), DATEToHex("24/12"), TIME4ToHex("12:34:56"),
                TIME6ToHex("12:34:56 24/12"), TIME8ToHex("Monday 12:34:56 24/12/2024") });
    }

    [Fact]
    public void VersionsCompareOnTheirNumbers()
    {
        // The fourth slot holds the letter found before or after the numbers, or '-' when there is
        // none; text without dots gives zeros.
        Assert.Equal(new[] { 1, 2, 3, '-' }, GetVersion("1.2.3"));
        Assert.Equal(new[] { 1, 2, 3, 'D' }, GetVersion("D1.2.3"));
        Assert.Equal(new[] { 1, 2, 3, 'D' }, GetVersion("1.2.3D"));
        Assert.Equal(new[] { 0, 0, 0, '-' }, GetVersion("123"));
        int[] fw = { 1, 2, 3, 'D' };
        // The result is 1 when the given text is older than fw, -1 when it is newer and 0 when
        // equal. Major is compared before minor and patch, so 1.1.9 is older, and the letter is
        // ignored.
        Assert.Equal(new[] { 0, 1, -1, 1, -1, 1, -1, 0 },
            new[] { CheckVersion(fw, "1.2.3"), CheckVersion(fw, "1.2.2"), CheckVersion(fw, "1.2.4"), CheckVersion(fw, "1.1.9"),
                CheckVersion(fw, "1.3.0"), CheckVersion(fw, "0.9.9"), CheckVersion(fw, "2.0.0"), CheckVersion(new[] { 1, 2, 3, '-' }, "D1.2.3") });
    }

    [Fact]
    public void PaddingRoundingAndTextHelpers()
    {
        // FRONT pads with zeros before the digits and CHAR pads after; text that is too long keeps
        // its first four digits.
        Assert.Equal(new[] { "00A5", "A500", "1234", "1234" },
            new[] { HexFixSize("A5", "FRONT", 4), HexFixSize("A5", "CHAR", 4), HexFixSize("12345", "FRONT", 4), HexFixSize("1234", "CHAR", 4) });
        Assert.Equal(new[] { "001F", "2345" }, new[] { StrToHex("1FH", 4), StrToHex("0x12345", 4) });
        // Decoding stops at the first 00 byte, and a leading 00 gives null.
        Assert.Equal(new[] { "AB", null }, new[] { HexStrToString("41420043"), HexStrToString("0041") });
        Assert.Equal(new[] { "4142", "00" }, new[] { StrToHex("AB"), StrToHex(null) });
        // RoundMaxValue rounds up and RoundMinValue rounds down at the place of the leading digit.
        // So 87 goes to 90 or 80, 250 to 300 or 200, and -87 up to -80.
        Assert.Equal(new[] { 90.0, 300.0, -80.0, 100000.0 }, new[] { RoundMaxValue(87), RoundMaxValue(250), RoundMaxValue(-87), RoundMaxValue(100000) });
        Assert.Equal(new[] { 80.0, 200.0, 100000.0 }, new[] { RoundMinValue(87), RoundMinValue(250), RoundMinValue(100000) });
        Assert.Equal(new[] { "000", "  ", "" }, new[] { GetStrPad(3), GetStrPad(2, 0x20), GetStrPad(65535) });
        // Two commas lie outside the quotes and one inside.
        Assert.Equal(2, SearchComma("a,\"b,c\",d"));
        Assert.Equal(2, CountString("a.b.c", "."));
        Assert.Equal("abc", RemoveQuote("\"ab\"c"));
    }
}
