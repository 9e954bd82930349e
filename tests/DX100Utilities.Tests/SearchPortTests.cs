/*
 * Writes serial-port and USB device entries under HKEY_LOCAL_MACHINE and checks what SearchPort
 * reads back from them. The constructor and Dispose both delete the two key trees, so each test
 * starts and ends without entries.
 */
using System;
using System.Windows.Forms;
using DX100Utilities;
using Microsoft.Win32;
using Xunit;

[Collection("registry")]
public class SearchPortTests : IDisposable
{
    const string SerialComm = "HARDWARE\\DEVICEMAP\\SERIALCOMM";
    const string Usb = "SYSTEM\\CurrentControlSet\\Enum\\USB\\Vid_0000&Pid_3210";

    public SearchPortTests()
    {
        Dispose();
    }

    public void Dispose()
    {
        // With false, DeleteSubKeyTree does not throw when the key is already gone.
        Registry.LocalMachine.DeleteSubKeyTree(SerialComm, false);
        Registry.LocalMachine.DeleteSubKeyTree(Usb, false);
    }

    static void AddDevice(string name, string port)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Usb + "\\" + name + "\\Device Parameters"))
            key.SetValue("PortName", port);
    }

    [Fact]
    public void ListActSerPortAddsEachListedPort()
    {
        var items = new ComboBox().Items;
        Assert.NotEqual("OK", SearchPort.ListActSerPort(items));
        Assert.Empty(items);

        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SerialComm))
        {
            key.SetValue("\\Device\\Serial0", "COM3");
            key.SetValue("\\Device\\Serial1", "COM7");
        }
        Assert.Equal("OK", SearchPort.ListActSerPort(items));
        var names = new string[items.Count];
        items.CopyTo(names, 0);
        // Registry value order is not fixed, so the names are sorted before comparing.
        Array.Sort(names);
        Assert.Equal(new[] { "COM3", "COM7" }, names);
    }

    [Fact]
    public void ListUSBPortGivesTheListedPortOfTheProduct()
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SerialComm))
            key.SetValue("\\Device\\Serial0", "COM5");
        AddDevice("stale", "COM9");
        // The only device's port, COM9, is not listed under SERIALCOMM, so the result is empty.
        Assert.Equal("", SearchPort.ListUSBPort(0, ""));
        AddDevice("dx100 adapter", "COM5");
        Assert.Equal("COM5", SearchPort.ListUSBPort(0, "dx100"));
        Assert.Equal("", SearchPort.ListUSBPort(0, "stale"));
        // A filter that matches no device still gives the listed port, while naming the device
        // with the unlisted port gives none.
        Assert.Equal("COM5", SearchPort.ListUSBPort(0, "other"));
    }
}
