/*
 * Checks that MainForm takes window position, size, port and model from the file at
 * MainForm.IniFile when shown. It also checks that the form writes changed values back to that
 * file when closed.
 */
using System.Drawing;
using System.IO;
using DX100Utilities;
using Xunit;

/// <summary>
/// Shares the registry collection with SearchPortTests, so xUnit runs them one after the other.
/// </summary>
[Collection("registry")]
public class MainFormTests
{
    [Fact]
    public void SettingsSurviveARunOfTheWindow()
    {
        var ini = new InitFileXML();
        ini.Setting.win_posx = 120; ini.Setting.win_posy = 80; ini.Setting.win_width = 640; ini.Setting.win_height = 480;
        ini.Setting.port = "/tmp/dx100-none"; ini.Setting.model = 1;
        Assert.Equal("OK", ini.SaveInitFileXML(MainForm.IniFile));

        using (var form = new MainForm())
        {
            form.Show();
            Assert.Equal(new Point(120, 80), form.Location);
            Assert.Equal(new Size(640, 480), form.Size);
            Assert.Equal("/tmp/dx100-none", form.cmbPort.Text);
            Assert.Equal("DO100", form.cmbModel.Text);
            form.Location = new Point(200, 150);
            // Only location and model change; size and port must come back as saved.
            form.cmbModel.SelectedIndex = 2;
            form.Close();
        }

        var back = new InitFileXML();
        Assert.Equal("OK", back.OpenInitFileXML(MainForm.IniFile));
        File.Delete(MainForm.IniFile);
        Assert.Equal(new object[] { 200, 150, 640, 480, "/tmp/dx100-none", 2 },
            new object[] { back.Setting.win_posx, back.Setting.win_posy, back.Setting.win_width, back.Setting.win_height, back.Setting.port, back.Setting.model });
    }
}
