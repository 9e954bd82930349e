/*
 * The DX100 Utilities main window. It loads the settings from DX100Utilities.xml beside the exe,
 * lists the serial ports, opens a DX100_IF link with the settings and runs the chosen module's
 * jobs. Each report arrives on a serial thread and is logged through BeginInvoke. On closing the
 * window's place, the port and the model go back into the settings file.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using DX100Interface;

namespace DX100Utilities
{
    /// <summary>
    /// Each job's report comes back on a serial thread through Report, which logs the current
    /// model's values and the link's traffic log.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// Built from the exe's folder, so the settings are found whatever the working directory
        /// is.
        /// </summary>
        internal static string IniFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DX100Utilities.xml");
        internal InitFileXML ini = new InitFileXML();
        internal ComboBox cmbPort = new ComboBox();
        internal ComboBox cmbModel = new ComboBox();
        internal TextBox txtValue = new TextBox();
        internal TextBox txtLog = new TextBox();
        /// <summary>
        /// Null means no link; Connect sets it, and Disconnect, Run and closing test it.
        /// </summary>
        private DX100_IF dxif;
        private DI100 di;
        private DO100 dout;
        private DIO100 dio;
        /// <summary>
        /// Set by Run just before a job starts, then read by the job and by Report. A reply is
        /// therefore formatted for the model its request was sent for, even if the combo box
        /// changes meanwhile.
        /// </summary>
        private int model;

        public MainForm()
        {
            Text = "DX100 Utilities";
            txtLog.Multiline = true;
            txtLog.ScrollBars = ScrollBars.Vertical;
            txtLog.Dock = DockStyle.Fill;
            FlowLayoutPanel bar = new FlowLayoutPanel();
            bar.Dock = DockStyle.Top;
            bar.AutoSize = true;
            cmbModel.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbModel.Items.AddRange(new object[] { "DI100", "DO100", "DIO100" });
            bar.Controls.AddRange(new Control[] { cmbPort, cmbModel,
                NewButton("Connect", Connect), NewButton("Disconnect", Disconnect), txtValue,
                NewButton("Read", Read), NewButton("Write DOs", WriteDOs), NewButton("Write DO", WriteDO),
                NewButton("Read Mode", ReadMode), NewButton("Write Mode", WriteMode) });
            Controls.Add(txtLog);
            Controls.Add(bar);

            if (File.Exists(IniFile))
            {
                string res = ini.OpenInitFileXML(IniFile);
                // A load that does not return "OK" is only logged, and the window starts with
                // whatever ini.Setting holds.
                if (res != "OK") Log(res);
            }
            AppSetting set = ini.Setting;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(set.win_posx, set.win_posy);
            Size = new Size(set.win_width, set.win_height);

            string ports = SearchPort.ListActSerPort(cmbPort.Items);
            if (ports != "OK") Log(ports);
            try
            {
                // A saved port wins. Otherwise the port comes from ListUSBPort, and anything it
                // throws is logged rather than stopping startup.
                cmbPort.Text = set.port != "" ? set.port : SearchPort.ListUSBPort(0, "");
            }
            catch (SystemException e)
            {
                Log(e.Message);
            }
            cmbModel.SelectedIndex = set.model;
            FormClosing += MainForm_FormClosing;
        }

        private Button NewButton(string text, Action act)
        {
            Button btn = new Button();
            btn.Text = text;
            btn.AutoSize = true;
            // The lambda captures act, so each click runs that handler on the window's thread.
            btn.Click += (s, e) => act();
            return btn;
        }

        internal void Log(string line)
        {
            txtLog.AppendText(line + Environment.NewLine);
        }

        /// <summary>
        /// Read from the settings on each use, so a changed station number applies to the next job.
        /// </summary>
        private int StationNo { get { return WisLib.StrToUInt(ini.Setting.stationNo); } }

        /// <summary>
        /// The numbers of the value box, each read with WisLib.StrToUInt.
        /// </summary>
        private int[] Values()
        {
            // "3, 10,20" splits on commas and trims, giving {3, 10, 20}.
            return Array.ConvertAll(txtValue.Text.Split(','), s => WisLib.StrToUInt(s.Trim()));
        }

        private void Connect()
        {
            AppSetting set = ini.Setting;
            try
            {
                // A previous link is closed first, so a second Connect replaces it instead of
                // leaving two open.
                Disconnect();
                dxif = new DX100_IF();
                // The new DX100_IF's port is still closed, so SetPort applies these settings to
                // it. Unparsable baud or data bits, or unknown parity or stop-bit names, throw
                // here and end in the catch.
                dxif.SetPort(cmbPort.Text, set.protocol, int.Parse(set.baudrate), int.Parse(set.databits),
                    (Parity)Enum.Parse(typeof(Parity), set.parity), (StopBits)Enum.Parse(typeof(StopBits), set.stopbits), set.timeout);
                dxif.OpenPort();
                // All three module objects share the one link; the model chosen in cmbModel
                // decides which one a button uses.
                di = new DI100(dxif);
                dout = new DO100(dxif);
                dio = new DIO100(dxif);
                Log("Connected: " + cmbPort.Text);
            }
            catch (Exception e)
            {
                Log(e.Message);
                // Dropping dxif after any failure keeps Run from using a half-made link.
                dxif = null;
            }
        }

        private void Disconnect()
        {
            // Repeated calls do nothing, and "Disconnected" is logged only when a link was
            // actually closed.
            if (dxif == null) return;
            dxif.ClosePort();
            dxif = null;
            Log("Disconnected");
        }

        /// <summary>
        /// Runs job for the chosen model when the link is open. DI100 has no outputs.
        /// </summary>
        private void Run(Action<int, DX100_IF.CallBackFunc> job, bool outputs)
        {
            // Index 0 is DI100, so jobs with outputs=true are refused for it before anything is
            // sent.
            if (dxif == null)
                Log("Not connected");
            else if (outputs && cmbModel.SelectedIndex == 0)
                Log("DI100 has no outputs");
            else
            {
                model = cmbModel.SelectedIndex;
                try
                {
                    // Only exceptions thrown while the request is built and sent are caught here;
                    // the reply arrives later through Report.
                    job(StationNo, Report);
                }
                catch (Exception e)
                {
                    Log(e.Message);
                }
            }
        }

        private void Read()
        {
            switch (cmbModel.SelectedIndex)
            {
                case 0: Run((id, cbf) => di.ReadDI(id, cbf), false); break;
                case 1: Run((id, cbf) => dout.ReadDO(id, cbf), false); break;
                case 2: Run((id, cbf) => dio.ReadDIO(id, cbf), false); break;
            }
        }

        private void WriteDOs()
        {
            Run((id, cbf) =>
            {
                // Run has ruled out model 0, so this branch picks DO100 for 1 and DIO100 for 2.
                if (model == 1) dout.WriteDOs(id, cbf, Values()[0]);
                else dio.WriteDOs(id, cbf, Values()[0]);
            }, true);
        }

        private void WriteDO()
        {
            Run((id, cbf) =>
            {
                int[] v = Values();
                // Takes two numbers from the value box; with fewer, the index exception reaches
                // Run's catch.
                if (model == 1) dout.WriteDO(id, cbf, v[0], v[1]);
                else dio.WriteDO(id, cbf, v[0], v[1]);
            }, true);
        }

        private void ReadMode()
        {
            Run((id, cbf) =>
            {
                if (model == 1) dout.ReadMode(id, cbf);
                else dio.ReadMode(id, cbf);
            }, true);
        }

        private void WriteMode()
        {
            Run((id, cbf) =>
            {
                int[] v = Values();
                // The first number is the mode and the rest are hold times, 16 slots for DO100 and
                // 8 for DIO100. With DO100, "3,10,20" gives mode 3, ht[0]=10, ht[1]=20 and zeros
                // elsewhere. Extra numbers are ignored, and the byte cast keeps the low 8 bits, so
                // 300 becomes 44.
                byte[] ht = new byte[model == 1 ? 16 : 8];
                for (int i = 1; i < v.Length && i <= ht.Length; i++) ht[i - 1] = (byte)v[i];
                if (model == 1) dout.WriteMode(id, cbf, v[0], ht);
                else dio.WriteMode(id, cbf, v[0], ht);
            }, true);
        }

        /// <summary>
        /// Runs on a serial thread: takes the values and the traffic log there, and logs them on the
        /// window's thread.
        /// </summary>
        private void Report(clsReport rep)
        {
            string text = "State=" + rep.State + " Result=" + rep.Result + " Message=" + rep.Message;
            switch (model)
            {
                case 0:
                    // DI100 shows eight hex digits, while DIO100 below shows four for DI and two
                    // for DO and mode.
                    text += " DI=" + di.di_val.ToString("X8");
                    break;
                case 1:
                    text += " DO=" + dout.do_val.ToString("X4") + " Mode=" + dout.do_mode.ToString("X4") + " HT=";
                    for (int i = 0; i < 16; i++) text += dout.GetHT(i) + " ";
                    break;
                case 2:
                    text += " DI=" + dio.di_val.ToString("X4") + " DO=" + dio.do_val.ToString("X2") + " Mode=" + dio.do_mode.ToString("X2") + " HT=";
                    for (int i = 0; i < 8; i++) text += dio.GetHT(i) + " ";
                    break;
            }
            // ToArray copies the log before it is walked, and TrimEnd drops the CR and LF the log
            // entries end with.
            foreach (string line in dxif.comm.debug.ToArray()) text += Environment.NewLine + line.TrimEnd();
            // The TextBox belongs to the window's thread, so the text is posted there, and the
            // serial thread goes on without waiting.
            BeginInvoke(new Action(() => Log(text)));
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (dxif != null) dxif.ClosePort();
            AppSetting set = ini.Setting;
            set.win_posx = Location.X;
            set.win_posy = Location.Y;
            set.win_width = Size.Width;
            set.win_height = Size.Height;
            set.port = cmbPort.Text;
            set.model = cmbModel.SelectedIndex;
            string res = ini.SaveInitFileXML(IniFile);
            // The log box is closing with the window, so a save error is shown in a message box
            // instead.
            if (res != "OK") MessageBox.Show(res);
        }
    }
}
