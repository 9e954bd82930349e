/*
 * Finds serial ports through the Windows registry. ListActSerPort copies the port names listed
 * under SERIALCOMM into a combo box's items. ListUSBPort picks one of four device registry roots
 * and keeps the device subkeys whose names contain a product string. It then reads each kept
 * device's PortName and returns the first one that also appears among the SERIALCOMM values. Both
 * methods are static and share no state.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DX100Utilities
{
  class SearchPort
     {
		static public string ListActSerPort(ComboBox.ObjectCollection cmbItems)
		{

			// Any SystemException raised while reading, including one caused by a missing key, is
			// returned as its message, and items added before the error stay in the combo box.
			try 
            {
		        RegistryKey Key;
                Key = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");
                String[] ValueNames;                 
                String Name;
		        Int32 i;
                Int32 j = Key.ValueCount;

                ValueNames = Key.GetValueNames();
                for(i=0; i < j; i++)
			    {
                    // The port name is stored in each value's data, not in the value's name.
                    Name = (String)Key.GetValue(ValueNames[i]);
                    cmbItems.Add(Name);
                }
                Key.Close();
                return ("OK");
            }
            catch (SystemException e )
            {
                return (e.Message);
            }
		}

		static public string ListUSBPort(int portnumber, String prodName)
		{
            // portnumber indexes this array directly. A value outside 0 to 3 throws, and no try
            // block in this method catches it.
            String[] RegStrings = {   "SYSTEM\\CurrentControlSet\\Enum\\USB\\Vid_0000&Pid_3210",
                                      "SOFTWARE\\ELTIMA Software\\SEC\\Config",
                                      "SYSTEM\\CurrentControlSet\\Enum\\FTDIBUS\\VID_0403+PID_6001+",
                                      "SYSTEM\\CurrentControlSet\\Enum\\FTDIBUS\\VID_0403+PID_6001+CA710001A\\0000" };

            RegistryKey Key;
            RegistryKey SubKey;
            RegistryKey SerialKey;
            String[] Sub;
            String[] TmpSub = null;
            String[] SerialValueNames;
            String[] ActiveSub = null;
            String Name;

	        Key = Registry.LocalMachine.OpenSubKey(RegStrings[portnumber]);
	        Sub = Key.GetSubKeyNames();

            Int32 i = 0;
            Int32 j;
            int cnt = 0;
            for (; i < Key.SubKeyCount; i++)
            {
                // For example, with subkeys "A12" and "B7" and prodName "12", only "A12" is kept.
                if (Sub[i].IndexOf(prodName) >= 0)
                {
                    Array.Resize(ref TmpSub, cnt + 1);
                    TmpSub[cnt++] = Sub[i];
                }
            }

            // When no subkey contains prodName, every subkey is checked instead.
            if (cnt == 0)
            {
                TmpSub = Sub;
                cnt = TmpSub.Length;
            }


            SerialKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DEVICEMAP\\SERIALCOMM");
            // No active ports, so no device can match.
            if (SerialKey == null)
                return ("");
            SerialValueNames = SerialKey.GetValueNames();

            i = 0;
            int n = 0;
            // A device counts as active when its Device Parameters PortName equals a SERIALCOMM
            // value. It is appended once for each equal value, so ActiveSub can hold duplicates.
            for (; i < cnt; i++)
            {
                SubKey = Key.OpenSubKey(TmpSub[i]);
                if (SubKey != null)
                {
                    SubKey = SubKey.OpenSubKey("Device Parameters");
                    if (SubKey != null)
                    {
                        Name = (String)SubKey.GetValue("PortName");
                        for (j = 0; j < SerialKey.ValueCount; j++)
                        {
                            if (Name == (String)SerialKey.GetValue(SerialValueNames[j]))
                            {
                                Array.Resize(ref ActiveSub, n + 1);
                                ActiveSub[n++] = TmpSub[i];
                            }
                        }
                    }
                }
            }


            // Each branch opens the matched subkeys again to read PortName a second time.
            if (n == 1)
            {
                SubKey = Key.OpenSubKey(ActiveSub[0]);
                SubKey = SubKey.OpenSubKey("Device Parameters");

                Name = (String)SubKey.GetValue("PortName");
		        return (Name);
            }
            else if (n > 1)
            {
                String[] Comm = new String[n];
                i = 0;
                for (; i < n; i++)
                {
                    SubKey = Key.OpenSubKey(ActiveSub[i]);
                    SubKey = SubKey.OpenSubKey("Device Parameters");
                    Comm[i] = (String)SubKey.GetValue("PortName");
                }

                // Port names for every match are read, but only the first one is returned, in
                // subkey enumeration order.
                return (Comm[0]);
            }
            // Reached when no device's port name appears in SERIALCOMM.
            return ("");
        }
    }
}
