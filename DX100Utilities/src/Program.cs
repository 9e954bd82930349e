/*
 * Enables visual styles, then runs MainForm on an STA thread until the form closes.
 */
using System;
using System.Windows.Forms;

namespace DX100Utilities
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
