using System;
using System.Windows.Forms;

namespace uiall
{
    static class Program
    {
        public static bool bSilent = false;
        public static LogFile logfile;

        /// <summary>
        /// The main entry point for the application. "/s" (in any case) runs silently.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.ToLower() == "/s")
                    bSilent = true;
            }
            // The log is created before Form1, whose constructor already writes to it.
            logfile = new LogFile();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
