using System;
using System.IO;

namespace uiall
{
    public class LogFile
    {
        private string logPath = Path.Combine(Path.GetTempPath(), "uiall.log");

        /// <summary>
        /// Appends msg as one line to uiall.log in the temp folder. With bTime set, the date and
        /// time come before the message.
        /// </summary>
        public void wrLog(string msg, bool bTime)
        {
            if (bTime)
                msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg;
            File.AppendAllText(logPath, msg + Environment.NewLine);
        }
    }
}
