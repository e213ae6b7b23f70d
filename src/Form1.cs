/*
 * Uninstalls, one after another, every application found under a registry branch, while a small
 * borderless window shows progress. The constructor gathers the registry entries into lst_uiInfo
 * and has ModifyCmd split each uninstall string into an executable and its arguments. The Load
 * handler then kills a fixed set of processes, starts a background thread that runs each
 * uninstaller in turn, and starts a one-second timer that animates the message. The worker thread
 * and the timer share cur_item and dot, and both change the label only through Invoke on the UI
 * thread. With an empty list the process exits before anything runs; when the worker finishes it
 * stops the timer and closes the form.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace uiall
{
    public partial class Form1 : Form
    { 
        public Form1()
        {
            InitializeComponent();
            // Zero opacity hides the window in silent mode, while the same uninstall flow still
            // runs.
            if (Program.bSilent)
                Opacity = 0;
            // ReadRegData must fill lst_uiInfo before ModifyCmd rewrites its entries.
            ReadRegData(Registry.LocalMachine);
            ModifyCmd();
        }

        private void Form1_Load(object sender, EventArgs e)
        {

            string[] uiProcX = {"ApCent",
                "HCLOUD", 
                "AutoGreen", 
                "HotSpot",
                "ubssrv_oc_only",
                "grckm",
                "Thermald",
                "RPMDaemon",
                "RPMMgr",
                "FlashBIOS",
                "AmbLED",
                "Setblock",
                "GCloud",
                "CldStnSrv",
                "EasyTune",
                "EZRAID",
                "FastBoot",
                "ThermalConsole",
                "SmartLockManager",
                "SmartKey" };

           
            // Environment.Exit ends the process at once, before any process is killed or any
            // thread is started.
            if (lst_uiInfo.Count<= 0)
            { 
                Environment.Exit(0);
            }

            foreach(string proc in uiProcX)
            {
                KillProc(proc);
            }

            // Shows the first entry until the worker thread replaces the text for each item it
            // handles.
            labMsg.Text = String.Format("Uninstall {0} now ", lst_uiInfo[0].apName);

            // As a background thread it does not keep the process alive once the foreground
            // threads end.
            var t = new Thread(UnInstall_Thread) { IsBackground = true };
            t.Start();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so t1_handler reaches
            // the label through Invoke.
            t1.Elapsed += new System.Timers.ElapsedEventHandler(t1_handler);
            t1.Start();

        }

        /// <summary>
        /// Names with no running process give an empty array. Because the loop sits inside the try,
        /// one failed Kill is logged and skips the remaining processes of that name.
        /// </summary>
        private void KillProc(string proc_name)
        {
            if(proc_name == null || proc_name=="")
            {
                return;
            }

            Process[] processes;
            try
            {
                processes = Process.GetProcessesByName(proc_name);

                foreach (Process p in processes)
                {
                    p.Kill();
                }
            }
            catch(Exception ex)
            {
                Program.logfile.wrLog("[ex28]: " + ex.Message, true);
            }
        }
        /// <summary>
        /// Any registry root other than LocalMachine is read at the second branch. If the branch is
        /// absent, OpenSubKey returns null, the next call throws, and the catch at the end logs it
        /// and leaves the list empty.
        /// </summary>
        private void ReadRegData(RegistryKey rootKey)
        {
            RegistryKey appcentKey;
            string appcentBranch = null;
            if (rootKey == Registry.LocalMachine)
            {
                appcentBranch = @"SOFTWARE\norrano\AppCenter\ApInfo";
            }
            else
            {
                appcentBranch = @"Software\Norrano";
            }

            try
            { 
                appcentKey = rootKey.OpenSubKey(appcentBranch);
                // The subkey names are read before the key is closed; each one is reopened below
                // by its full path.
                string[] regKeEnt = appcentKey.GetSubKeyNames();

                appcentKey.Close();
                if (regKeEnt.Length < 1)
                {
                    return;
                }

                foreach (string tmpKeEnt in regKeEnt)
                {
                    string branch = "";
                    uiInfo tmpUii;
                    tmpUii = new uiInfo();
                    branch = appcentBranch + "\\" + tmpKeEnt;

                    int istart = 0;
                    bool bExist = false;

                    try
                    {
                        appcentKey = rootKey.OpenSubKey(branch);
                        if(appcentKey == null)
                        {
                            continue;
                        }
                        
                        tmpUii.apName = (string)(appcentKey.GetValue("Name"));
                        tmpUii.path = (string)(appcentKey.GetValue("Path"));
                        // uiCmd starts as a copy of Path and is replaced by the quoted
                        // setup_ui.iss in the same folder. For example, Path C:\App\x.exe gives
                        // "C:\App\setup_ui.iss", and bIssExist is set only if that file exists.
                        tmpUii.uiCmd = (string)(appcentKey.GetValue("Path"));
                        tmpUii.uninstall = (string)(appcentKey.GetValue("Uninstall"));
                        appcentKey.Close();

                        if (tmpUii.uiCmd != null)
                        {
                            istart = tmpUii.uiCmd.LastIndexOf('\\');
                            if (istart != -1)
                            {
                                string issFilePath = tmpUii.uiCmd.Substring(0, istart + 1) + "setup_ui.iss";
                                 
                                tmpUii.uiCmd = "\""+ issFilePath + "\"";
                                if (File.Exists(issFilePath))
                                {
                                    tmpUii.bIssExist = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error in one subkey is logged and the loop goes on to the next
                        // subkey.
                        Program.logfile.wrLog("[ex41]: " + ex.Message, true);
                    }

                    // Only entries with both Name and Uninstall are kept; with duplicate names,
                    // the first one read wins.
                    if (tmpUii.apName != null && tmpUii.uninstall != null)
                    {
                        foreach(uiInfo uii in lst_uiInfo)
                        { 
                            if (uii.apName == tmpUii.apName)
                            {
                                bExist = true;
                                break;
                            }
                        }
                        if(bExist == false)
                            lst_uiInfo.Add(tmpUii);
                    }
                } 

            }
            catch(Exception ex)
            {
                Program.logfile.wrLog("[ex33]: " + ex.Message, true);
            }
            
        }

        private void ModifyCmd()
        {
            for(int i=0;i<lst_uiInfo.Count;i++)
            {
                int istart = 0;
                uiInfo tmpuii = lst_uiInfo[i];
                if (tmpuii.bIssExist == false)
                {
                    string pathTmp = tmpuii.uninstall;
                    // Uninstall is never null here, because ReadRegData keeps only entries that
                    // have it. Example: setup.exe /M{A1} gives uiCmd "/M{A1} /X" and uninstall
                    // "setup.exe"; the character just before the marker is dropped.
                    istart = pathTmp.IndexOf("/M");
                    if (istart != -1)
                    {
                        tmpuii.uiCmd = pathTmp.Substring(istart) + " /X";
                        tmpuii.uninstall = pathTmp.Substring(0, istart - 1);
                    }
                    else
                    {
                        // Example: setup.exe -runfromtemp -l0x0409 gives uiCmd "-runfromtemp
                        // -l0x0409" and uninstall "setup.exe".
                        istart = pathTmp.IndexOf("-runfromtemp");
                        if (istart != -1)
                        {
                            tmpuii.uiCmd = pathTmp.Substring(istart);
                            tmpuii.uninstall = pathTmp.Substring(0, istart - 1);
                        }
                    }
                    // With neither marker found, uiCmd still holds the quoted .iss path or null,
                    // so the default arguments take its place.
                    if (istart == -1)
                    {
                        tmpuii.uiCmd = "-l0x0409 -removeonly";
                    }
                }
                else
                {
                    // The first space is searched for only after the last backslash, so spaces in
                    // folder names stay in the path. C:\Program Files\App\setup.exe -x becomes
                    // C:\Program Files\App\setup.exe. With no backslash or no space, the entry is
                    // left as it is.
                    istart = tmpuii.uninstall.LastIndexOf('\\');
                    if (istart == -1)
                        continue;
                    istart++;
                    istart = tmpuii.uninstall.IndexOf(' ', istart);
                    if (istart == -1)
                        continue;
                    tmpuii.uninstall = tmpuii.uninstall.Substring(0, istart);
                    // The result reads /s /f1"C:\App\setup_ui.iss" -removeonly.
                    tmpuii.uiCmd = "/s /f1" + tmpuii.uiCmd;
                    tmpuii.uiCmd = tmpuii.uiCmd + " -removeonly";
                }
                lst_uiInfo[i] = tmpuii;
            }
        }

        /// <summary>
        /// Invoke blocks until the UI thread has set the label. A failed launch or a non-zero exit
        /// code is only logged, and the loop goes on to the next entry.
        /// </summary>
        private void UnInstall_Thread()
        {
            Delg_SetMsg delg = new Delg_SetMsg(delg_setMsg);
            Delg_CloseForm delg_cform = new Delg_CloseForm(delg_closeForm);
            foreach (uiInfo uii in lst_uiInfo)
            {
                string strInfo = null;
                int res = 0;
                bool bLaunched = true;

                cur_item = uii.apName;
                strInfo = String.Format("Uninstall {0} now ", uii.apName);
                Program.logfile.wrLog(strInfo, true);
                // Resetting dot makes the animation start over for the new item.
                dot = 0;
                
                this.Invoke(delg, new object[] { strInfo }); 
                preUnInst(uii);

                // If Start throws, res keeps 0, so the failure is caught through bLaunched
                // instead.
                bLaunched = LaunchAndWait(uii.uninstall, uii.uiCmd, ref res, true);
                if (!bLaunched || res != 0)
                {
                    Program.logfile.wrLog("Uninstall " + cur_item + " fail.", true);
                }
                 
            } 

            t1.Stop();
            this.Invoke(delg_cform, new object[] { });
        
        }

       /// <summary>
       /// Only the app whose lowercased name matches runs two helper programs from its Path folder
       /// before its uninstaller. Their exit codes are ignored.
       /// </summary>
       private void preUnInst(uiInfo uii)
       {
            int istart = -1;
            int res = 0;
            // apName is never null, because ReadRegData drops entries without Name.
            string curItem = uii.apName.ToLower();
            string exeFolder = "";
            string exe = "";

            // An app without Path goes on to its uninstaller.
            if (uii.path == null)
                return;
            istart = uii.path.LastIndexOf('\\');
            if (istart == -1)
                    return;
            exeFolder = uii.path.Substring(0, istart + 1);

            if (curItem == "smart timelock")
            { 
                exe = exeFolder + "stlServiceCtrl.exe" ;
                LaunchAndWait(exe, "stop", ref res, true);
                exe = exeFolder +  "TimeMgmtDaemon.exe";
                LaunchAndWait(exe, "/GBSMART6 --Uinstall", ref res, true);
            }

        }
        /// <summary>
        /// dot goes 1 to 4, showing one to four dots. On the tick after 4 it resets to 0 and shows
        /// the bare message, so one cycle lasts five ticks.
        /// </summary>
        private void t1_handler(object sender, System.Timers.ElapsedEventArgs e)
        {
            Delg_SetMsg delg = new Delg_SetMsg(delg_setMsg);
            string strInfo = String.Format("Uninstall {0} now ", cur_item);
            string ext = "";
                
            if (dot == 4)
            {
                dot = 0;
                
                this.Invoke(delg, new object[] { strInfo });
                return;
            }
            dot++;
            for (int i = 1; i <= dot; i++)
            {
                ext = ext + ".";
            }

            if (ext != "")
                strInfo = strInfo + ext;
            this.Invoke(delg, new object[] { strInfo });
        }

        private void delg_setMsg(string msg)
        {
            labMsg.Text = msg;
        }

        private void delg_closeForm()
        {
            Close();
        }

        private delegate void Delg_SetMsg(string msg); 
        private delegate void Delg_CloseForm();

        /// <summary>
        /// iRes is set only when bWait is true, and the result is false whenever Start throws.
        /// </summary>
        private bool LaunchAndWait(string Exe,string strCmd,ref int iRes,bool bWait=true)
        {
            bool bLaunched = true;
            Process ps = new Process();
            ProcessStartInfo psParam = new ProcessStartInfo();
            psParam.FileName = Exe;
            psParam.Arguments = strCmd;
            if (strCmd == null)
                psParam.CreateNoWindow = false;
            else
                psParam.CreateNoWindow = true;
            psParam.UseShellExecute = true;
            psParam.WindowStyle = ProcessWindowStyle.Normal;
            ps.StartInfo = psParam;
            try
            {
                bLaunched = ps.Start();
                if(bWait)
                {
                    // WaitForExit blocks the calling thread; this runs on the worker thread, so
                    // the window keeps repainting.
                    ps.WaitForExit();
                    iRes = ps.ExitCode;
                }
            }
            catch(Exception ex)
            {
                Program.logfile.wrLog("[ex74]: " + ex.Message, true);
                bLaunched = false;
            }
            // Close frees the Process object's resources and leaves the started program running.
            ps.Close();

            return bLaunched;
        }

        /// <summary>
        /// Filled in the constructor, then read by Load and by the worker thread. The worker writes
        /// cur_item and the timer reads it, while both write dot.
        /// </summary>
        private List<uiInfo> lst_uiInfo = new List<uiInfo>();
        private string cur_item;
        private int dot;

        /// <summary>
        /// The interval is 1000 ms, and AutoReset defaults to true, so ticks repeat until the
        /// worker calls Stop.
        /// </summary>
        private System.Timers.Timer t1 = new System.Timers.Timer(1000); 
    }
}
