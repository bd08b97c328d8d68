using System;
using System.Windows.Forms;
using Proxy.Log;

namespace ServerConfigCheck
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            LogManager.InitializeFileLogger("ServerConfigCheck");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
