/*
 * Round-trips AppSetting through an XML file written by SaveInitFileXML and read by
 * OpenInitFileXML, and each test deletes its file after reading. The tests fix three rules. Every
 * field survives a save and reopen. A missing or unparsable file returns a message other than OK
 * and leaves the current settings as they were. Fields absent from the file take default values.
 */
using System.IO;
using DX100Utilities;
using Xunit;

public class InitFileXMLTests
{
    /// <summary>
    /// The random name keeps tests from reading each other's files.
    /// </summary>
    static string TempFile() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");

    [Fact]
    public void SaveThenOpenGivesBackEveryField()
    {
        string file = TempFile();
        var ini = new InitFileXML();
        AppSetting s = ini.Setting;
        s.helpFile = "h.pdf"; s.pathcfg = "cfg"; s.pathfirmware = "fw"; s.lastSelATC = 1;
        s.pathATCStep = new[] { new FileStepCal { aliasName = "A", path = "a.stp" }, new FileStepCal { aliasName = "B", path = "b.stp" } };
        s.win_posx = 10; s.win_posy = 20; s.win_width = 300; s.win_height = 200;
        s.protocol = 2; s.model = 1; s.port = "COM4"; s.baudrate = "9600"; s.databits = "7"; s.parity = "Even";
        s.stopbits = "2"; s.stationNo = "5"; s.production = "on"; s.debug = "on"; s.timeout = 500;
        Assert.Equal("OK", ini.SaveInitFileXML(file));

        var back = new InitFileXML();
        Assert.Equal("OK", back.OpenInitFileXML(file));
        File.Delete(file);
        AppSetting b = back.Setting;
        Assert.Equal(new object[] { "h.pdf", "cfg", "fw", 1, 10, 20, 300, 200, 2, 1, "COM4", "9600", "7", "Even", "2", "5", "on", "on", 500 },
            new object[] { b.helpFile, b.pathcfg, b.pathfirmware, b.lastSelATC, b.win_posx, b.win_posy, b.win_width, b.win_height, b.protocol,
                b.model, b.port, b.baudrate, b.databits, b.parity, b.stopbits, b.stationNo, b.production, b.debug, b.timeout });
        Assert.Equal(new[] { "A", "a.stp", "B", "b.stp" },
            new[] { b.pathATCStep[0].aliasName, b.pathATCStep[0].path, b.pathATCStep[1].aliasName, b.pathATCStep[1].path });
    }

    [Fact]
    public void MissingOrBrokenFileKeepsTheSettings()
    {
        var ini = new InitFileXML();
        ini.Setting.port = "COM9";
        string file = TempFile();
        // With no file yet, the returned message names the file instead of saying OK.
        Assert.Contains(Path.GetFileName(file), ini.OpenInitFileXML(file));
        // The root element is never closed, so the XML cannot be parsed.
        File.WriteAllText(file, "<AppSetting><port>COM1</port>");
        string res = ini.OpenInitFileXML(file);
        File.Delete(file);
        Assert.NotEqual("OK", res);
        Assert.Equal("COM9", ini.Setting.port);
    }

    [Fact]
    public void MissingFieldsTakeTheDefaults()
    {
        string file = TempFile();
        File.WriteAllText(file, "<?xml version=\"1.0\"?><AppSetting><port>COM2</port><model>2</model></AppSetting>");
        var ini = new InitFileXML();
        Assert.Equal("OK", ini.OpenInitFileXML(file));
        File.Delete(file);
        // Only port and model come from the file; the other values are what fields take when the
        // file leaves them out.
        Assert.Equal(new object[] { "COM2", 2, "57600", "None", "1", 1000, 800, -1, "help/DX100Utilities.PDF" },
            new object[] { ini.Setting.port, ini.Setting.model, ini.Setting.baudrate, ini.Setting.parity, ini.Setting.stopbits,
                ini.Setting.timeout, ini.Setting.win_width, ini.Setting.lastSelATC, ini.Setting.helpFile });
    }
}
