/*
 * Runs the client update window. On load it kills other copies of this updater and the launcher
 * processes, resolves the server URL and local folder, and lists the files to download. It then
 * deletes local DLL and EXE files the server's FileVersion.xml no longer lists, and starts one
 * asynchronous WebClient download per checked item. The static downLoadsCount starts at the number
 * of listed items, and each completion, real or passed in after a failed start, decrements it
 * under lockObject. At zero the form starts EH.exe and iPlat4C_IDK.exe if the arguments ask for
 * them, then closes. Each completion also updates the status text, the progress bar and the local
 * ClientFileVersion.xml, with UI writes marshalled to the form's thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Pribeto.SR.iPlat4c.ClientVersion;

namespace Pribeto.SR.iPlat4c.ClientUpdate
{
    public partial class Main : Form
    {
        #region Field
        /// <summary>
        /// Reloaded from ClientFileVersion.xml just before each Update or Delete call, so each
        /// change is applied to the file's latest contents.
        /// </summary>
        private ClientVersionFile clientVersionFile;
        /// <summary>
        /// Names such as "Assemblies/FileVersion.xml" are appended directly, so the value must end
        /// with a slash.
        /// </summary>
        private string websiteAddress; // requested website
        /// <summary>
        /// Relative file names are appended directly, so it must end with a separator;
        /// GetLocalUpdatePath adds one only for the base-directory case.
        /// </summary>
        private string saveToLocation; // directory where latest files are saved
        /// <summary>
        /// Static, so each executable is started at most once per process even if the launch step
        /// runs more than once.
        /// </summary>
        private static bool ehIsOpened = false;
        private static bool idkIsOpened = false;
        /// <summary>
        /// Counts listed downloads whose completion has not yet been handled. LoadFiles sets it, a
        /// refresh resets it and each completion decrements it. Reaching zero triggers the
        /// launch-and-close step, and a nonzero value makes closing the form prompt the user.
        /// </summary>
        static int downLoadsCount = 0;
        /// <summary>
        /// Only the first caught IOException or UnauthorizedAccessException shows a message before
        /// the process exits; any later ones are silently passed over.
        /// </summary>
        static bool excepionIsShowed = false;
        /// <summary>
        /// Set only after a full pass, so redundant-file deletion runs at most once per process; if
        /// reading the server list throws, it stays false.
        /// </summary>
        public static bool redundancyFilesDeleted = false;
        /// <summary>
        /// Serialises the download counter, status text writes, progress bar steps and version-file
        /// updates across completion callbacks.
        /// </summary>
        private object lockObject = new object();

        private delegate void AsyncMethodCaller();
        private delegate void CloseDelagate();

        /// <summary>
        /// Lets SetStatus re-enter itself on the UI thread through Invoke; SetProgressBarCallback
        /// does the same for SetProgressBar.
        /// </summary>
        private delegate void delSetStatus(String Status, String itemText);
        private delegate void delVoidFunction();

        private delegate void SetProgressBarCallback();
        #endregion


        #region Constructor
        public Main()
        {
            InitializeComponent();
            // Allows at most three concurrent HTTP connections per host, so when more files are
            // checked the extra WebClient requests wait for a free connection.
            System.Net.ServicePointManager.DefaultConnectionLimit = 3;
        }
        #endregion

        #region Event Handlers
        private void Main_SizeChanged(object sender, EventArgs e)
        {
            // Minimising moves the window to the tray icon and shows a balloon tip for 3000 ms.
            if (WindowState == FormWindowState.Minimized)
            {
                this.ShowInTaskbar = false;
                notifyIcon.Visible = true;
                notifyIcon.ShowBalloonTip(3000, "下载中...", "业务模块但仍在下载！", ToolTipIcon.Info);
            }
        }

        private void notifyIcon1_Click(object sender, EventArgs e)
        {
            // Restores the window from the tray: normal size, focused, back in the taskbar, with
            // the tray icon hidden again.
            WindowState = FormWindowState.Normal;
            this.Activate();
            notifyIcon.Visible = false;
            this.ShowInTaskbar = true;
        }

        private void InvokeUpdate()
        {
            // With nothing checked no completion will ever bring the counter to zero, so the
            // launch-and-close step runs at once.
            if (lstFiles.CheckedItems.Count == 0)
            {
                StartEhDownloadVersionFileAndClose();
            }
            else
            {
                // Set the minimum and maximum value of the Progress bar
                progressBar1.Minimum = 0;
                // One step per checked item, including items still downloading after a refresh,
                // because their completions also call SetProgressBar.
                progressBar1.Maximum = lstFiles.CheckedItems.Count;
                progressBar1.Value = 0;

                foreach (ListViewItem lvItem in lstFiles.CheckedItems)
                {
                    // A refresh leaves downloads in progress running; their completions are still counted.
                    if (lvItem.SubItems[1].Text == "Downloading") continue;
                    try
                    {
                        // A separate WebClient per file lets downloads overlap; each raises its
                        // own completion, carrying the item's FileVersionInfo Tag as UserState.
                        WebClient myWebClient = new WebClient();
                        myWebClient.DownloadFileCompleted +=
                            new AsyncCompletedEventHandler(download_DownloadCompleted);

                        // Column 0 holds the relative name and column 2 the URL from LoadFiles;
                        // e.g. "C:\App\" plus "Sub\A.dll" gives "C:\App\Sub\A.dll".
                        string localFileName = saveToLocation + lvItem.SubItems[0].Text;
                        localFileName = RenameConFile(localFileName);


                        // The target folder must exist before DownloadFileAsync writes the file
                        // into it.
                        CreateFolder(localFileName);
                        myWebClient.DownloadFileAsync(new Uri(lvItem.SubItems[2].Text), localFileName, lvItem.Tag);

                        SetStatus("Downloading", lvItem.Text);
                    }
                    catch (Exception err)
                    {
                        lvItem.SubItems[1].Text = "Error";
                        // No completion event follows a download that did not start; count it here.
                        download_DownloadCompleted(null, new AsyncCompletedEventArgs(err, false, lvItem.Tag));
                    }
                }
            }
        }
        /// <summary>
        /// Appends "fig" to a path ending in ".con", e.g. "App.exe.con" becomes "App.exe.config";
        /// any other path is returned unchanged, and the check is case-sensitive.
        /// </summary>
        private static string RenameConFile(string localFileName)
        {
            const string conFileFlag = ".con";

            if (localFileName.EndsWith(conFileFlag))
                localFileName += "fig";
            return localFileName;
        }
        /// <summary>
        /// Creates the file's parent directory, including any missing intermediate folders, when it
        /// does not exist yet.
        /// </summary>
        private static void CreateFolder(string localFileName)
        {
            // Create dir
            FileInfo fInfo = new FileInfo(localFileName);
            if (!fInfo.Directory.Exists) fInfo.Directory.Create();
        }

        /// <summary>
        /// Handles one finished download, or a failed start passed in by InvokeUpdate with a null
        /// sender.
        /// </summary>
        void download_DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            FileVersionInfo userState = (FileVersionInfo)e.UserState;
            try
            {
                // The counter is decremented first, so on the last completion the launch-and-close
                // step runs before this file's status, progress step and version entry are
                // written.
                lock (lockObject)
                {
                    downLoadsCount--;
                    if (downLoadsCount == 0)
                    {
                        StartEhDownloadVersionFileAndClose();
                    }
                }

                // A cancelled download is treated as failed: it gets "Error" status, and its
                // version entry is not updated.
                bool downloadFailed = e.Error != null || e.Cancelled;
                SetStatus(downloadFailed ? "Error" : "Completed", userState.Name);
                SetProgressBar();
                if (downloadFailed) return;

                // 成功下载某一客户端文件后，在此更新本地客户端文件的版本。
                lock (lockObject)
                {
                    // The reload and update happen inside the lock so concurrent completions do
                    // not interleave changes to ClientFileVersion.xml; the entry takes the
                    // LastWriteTime carried by the FileVersionInfo.
                    clientVersionFile = ClientVersionFile.GetClientVersionFile(saveToLocation + "ClientFileVersion.xml");
                    clientVersionFile.Update(userState.Name, userState.LastWriteTime);
                }
            }
            catch (System.IO.IOException)
            {
                // The first IOException shows a message naming the file, then the process exits at
                // once without waiting for other downloads.
                if (!excepionIsShowed)
                {
                    excepionIsShowed = true;
                    MessageBox.Show(string.Format("“{0}”此功能正在下载更新中，请关闭系统"
                            + "重新登录，稍后进入该功能！"
                        , userState.Name));
                    Environment.Exit(0);
                }
            }
        }
        /// <summary>
        /// Sets the status column of the first item whose text equals itemText; if no item matches,
        /// nothing changes. Calls from other threads are re-run synchronously on the UI thread.
        /// </summary>
        private void SetStatus(String Status, String itemText)
        {
            // Check if the ListView is manipulated from any thread other than the one it was created on
            if (lstFiles.InvokeRequired)
            {
                delSetStatus d = new delSetStatus(SetStatus);
                this.Invoke(d, new object[] { Status, itemText });
            }
            else
            {
                // manipulate the ListView because this is the thread the ListView was created on.
                foreach (ListViewItem lvItem in lstFiles.Items)
                {
                    if (lvItem.Text == itemText)
                    {
                        lock (lockObject)
                        {
                            lvItem.SubItems[1].Text = Status;
                        }
                        break;
                    }
                }
            }
        }

        // 启动EH&同时下载Version文件，然后退出
        private void StartEhDownloadVersionFileAndClose()
        {
            // EH.exe is started before iPlat4C_IDK.exe, and Close runs after both; with
            // downLoadsCount at zero, Main_FormClosing lets the form close without a prompt.
            StartEH();
            StartiPlat4C_IDK();
            Close();
        }
        private void StartiPlat4C_IDK()
        {
            // Runs only when the StartiPlat4CIDK argument is set and the executable exists in the
            // base directory; if it is missing, nothing happens.
            if (!Args.StartiPlat4CIDK) return;

            if (!idkIsOpened)
            {
                FileInfo idk = new FileInfo(Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory + "\\iPlat4C_IDK.exe" }));
                if (idk.Exists)
                {
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\iPlat4C_IDK.exe";
                    // The EH argument is passed on with each "__" replaced by a space, e.g. "a__b"
                    // becomes "a b".
                    if (Args.EH != null) process.StartInfo.Arguments = Args.EH.Replace("__", " ");
                    process.Start();
                    idkIsOpened = true;
                }
            }
        }

        private void StartEH()
        {
            // Gated by the StartEH argument; as with the IDK start, a missing EH.exe is skipped,
            // and the static flag stops a second start.
            if (!Args.StartEH) return;

            if (!ehIsOpened)
            {
                FileInfo eh = new FileInfo(Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory + "\\EH.exe" }));
                if (eh.Exists)
                {
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "\\EH.exe";
                    if (Args.EH != null) process.StartInfo.Arguments = Args.EH.Replace("__", " ");
                    process.Start();
                    ehIsOpened = true;
                }
            }
        }

        private void SetProgressBar()
        {
            // Check if the progress bar is manipuated from any thread other than the one it was created on
            if (progressBar1.InvokeRequired)
            {
                SetProgressBarCallback d = new SetProgressBarCallback(SetProgressBar);
                this.Invoke(d);
            }
            else
            {
                // manipulate the progress bar because this is the thread the progress bar was created on.
                lock (lockObject)
                {
                    // Value may not exceed the Maximum set in InvokeUpdate, so there must be at
                    // most one call per counted item.
                    progressBar1.Value++;
                }
            }
        }

        /// <summary>
        /// Joins the entries with a newline after each one, e.g. {"a","b"} gives "a\nb\n"; an empty
        /// collection gives an empty string.
        /// </summary>
        String StringBuilderToString(System.Collections.Specialized.StringCollection sb)
        {
            String sRet = string.Empty;
            foreach (String entry in sb)
            {
                sRet = sRet + entry + "\n";
            }
            return sRet;
        }
        private void LoadFiles()
        {
            // The list is rebuilt from scratch on every call.
            lstFiles.Items.Clear();

            // Create a list of files in the server folder
            String localFileVersion = saveToLocation + "ClientFileVersion.xml";
            String remoteVersion = websiteAddress + "Assemblies/FileVersion.xml";

            // GetDownLoadFiles receives the local ClientFileVersion.xml path, the server's
            // FileVersion.xml URL and the Folders and ExcludeFolders arguments; its result is the
            // list shown.
            IList<FileVersionInfo> downLoadFiles = FileVersionInfo.GetDownLoadFiles(localFileVersion, remoteVersion, Args.Folders, Args.ExcludeFolders);

            // With no files, the counter keeps its previous value and the list stays empty.
            if (downLoadFiles.Count == 0) return;
            foreach (var file in downLoadFiles)
            {
                // Skip the updater itself
                if (file.Name.ToUpper().EndsWith("CLIENTUPDATE.EXE"))
                {
                    continue;
                }
                else
                {
                    // Create a ListViewItem and corresponding sub-items
                    ListViewItem lvi = new ListViewItem();
                    // Every item starts checked, so InvokeUpdate downloads all of them; sub-item 1
                    // is the status and sub-item 2 the download URL.
                    lvi.Checked = true;
                    lvi.SubItems.Add("Not started");
                    // Backslashes in the relative name become forward slashes, e.g. "Sub\A.dll"
                    // gives websiteAddress + "Assemblies/Sub/A.dll".
                    lvi.SubItems.Add(websiteAddress 
                        + "Assemblies" + Path.AltDirectorySeparatorChar 
                        + file.Name.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    lvi.Text = file.Name;
                    // The Tag carries the FileVersionInfo through the download as UserState; the
                    // completion handler reads its Name and LastWriteTime.
                    lvi.Tag = file;

                    lstFiles.Items.Add(lvi);

                    try
                    {
                        // With DeleteBeforeUpdate the existing local copy is removed first; an
                        // UnauthorizedAccessException shows one message and ends the process.
                        if (Args.DeleteBeforeUpdate)
                        {
                            FileInfo fInfo = new FileInfo(saveToLocation + file.Name);
                            if (fInfo.Exists) fInfo.Delete();
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // 无法删除文件
                        if (!excepionIsShowed)
                        {
                            excepionIsShowed = true;
                            MessageBox.Show(string.Format("{0}等文件无法更新，正在被另一进程使用。\r\n请关闭已打开的客户端，重新更新！", file.Name));
                            Environment.Exit(0);
                        }
                    }
                }
            }

            // All items start checked, so this equals the number of completions InvokeUpdate will
            // produce.
            downLoadsCount = lstFiles.Items.Count;
        }
        /// <summary>
        /// Removes local .dll and .exe files under saveToLocation that the server's FileVersion.xml
        /// does not list, and drops their entries from ClientFileVersion.xml.
        /// </summary>
        private void DeleteRedundancyFiles()
        {
            // redundacnyFilesDeleted变量保证每次双击客户端快捷方式，只删除一次。如果有文件不能被删除也就不能尝试重复删除了。
            if (redundancyFilesDeleted) { return; }

            // try to delete files that are not in the server directory
            string httpRequest = websiteAddress + "Assemblies/FileVersion.xml";
            DataSet dsOut = new DataSet();
            // ReadXml loads the server list straight from the URL; any failure propagates to
            // Main_Load.
            dsOut.ReadXml(httpRequest);
            
            Hashtable serverFilesHashtable = new Hashtable();
            FileVersionInfo.GetFileInfos(dsOut, serverFilesHashtable);

            DirectoryInfo directory = new DirectoryInfo(saveToLocation);
            FileInfo[] localFiles = directory.GetFiles("*.*", SearchOption.AllDirectories);
            foreach (FileInfo file in localFiles)
            {
                // The key is the uppercased path relative to saveToLocation, e.g.
                // "C:\App\Sub\A.dll" becomes "SUB\A.DLL"; a server entry matches only if stored in
                // the same form.
                string filePath = file.FullName.Replace(saveToLocation, string.Empty).ToUpper();
                // Only a root-level uninst.exe matches, compared case-insensitively because the
                // key is uppercase.
                if (filePath.Equals("uninst.exe", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Only DLL and EXE files are candidates; other file types are never deleted here.
                if (filePath.EndsWith(".DLL") || filePath.EndsWith(".EXE"))
                    if (serverFilesHashtable[filePath] == null)
                    {
                        // Any deletion failure is ignored, leaving the file and its version entry
                        // in place.
                        try
                        {
                            Console.WriteLine("delete {0}", file.FullName);
                            file.Delete();

                            clientVersionFile = ClientVersionFile.GetClientVersionFile(saveToLocation + "ClientFileVersion.xml");
                            clientVersionFile.Delete(filePath);
                        }
                        catch (UnauthorizedAccessException)
                        {
                        }
                        catch (Exception)
                        {
                        }
                    }
            }

            redundancyFilesDeleted = true;
        }



        private void GetDownloadFiles()
        {
            try
            {
                // Any failure while loading, such as an unreachable server, shows the details and
                // keeps the items added so far; Main_Load then continues.
                progressBar1.Value = 0;
                lock (lockObject)
                {
                    LoadFiles();
                }
            }
            catch (Exception err)
            {
                MessageBox.Show("发生一个未捕获异常。请检查你的网络。"
                    + Environment.NewLine + Environment.NewLine
                    + "更多细节： "
                    + err.ToString());
            }
        }

        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Prompts only while downloads are outstanding; with the counter at zero the form
            // closes normally.
            if (downLoadsCount != 0)
            {
                if (MessageBox.Show("您想要退出当前正在运行的下载吗？", "取消",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    // After the user confirms, closing is still refused while a file with the
                    // checked name prefix is downloading; otherwise the process exits at once,
                    // abandoning other downloads.
                    bool checkRet = FormClosingCheck();
                    if (checkRet)
                    {
                        MessageBox.Show("有重要更新！请稍等。");
                        e.Cancel = true;
                    }
                    else
                    {
                        Environment.Exit(0);
                    }
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void Main_Load(object sender, EventArgs e)
        {
            // Prefixes the title with the executable's directory, e.g. "C:\App Client Update".
            this.Text = Path.GetDirectoryName(Application.ExecutablePath) + " " + this.Text;

            // Kill another process is running
            KillAnotherClientUpdateIsRunning();

            // The tray icon stays hidden until the window is minimised.
            notifyIcon.Visible = false;

            if (Args.RunInBehind)
                WindowState = FormWindowState.Minimized;

            // Both values must be set before the list is loaded, since every later step appends
            // names to them.
            websiteAddress = GetWebServerUrl();
            saveToLocation = GetLocalUpdatePath();

            // Order matters: the launcher is stopped before files are deleted or overwritten, the
            // list loads before redundant files are removed, and downloads start last.
            KillLaunchProcess();

            // Get all the new files we need and load them into a list view
            GetDownloadFiles();

            DeleteRedundancyFiles();

            // Get the chosen files and invoke the downloader   
            InvokeUpdate();
        }

        /// <summary>
        /// Kills other running copies of this same executable, matched by process name and full
        /// path, and spares the current process.
        /// </summary>
        private void KillAnotherClientUpdateIsRunning()
        {
            // 若之前操作启动了另一个进程依旧在运行，把之前的已启动进程杀掉
            foreach (var p in System.Diagnostics.Process.GetProcesses())
            {
                if (p.ProcessName.ToUpper() == "PRIBETO.SR.IPLAT4C.CLIENTUPDATE")
                {
                    if (System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName.ToUpper()
                        .Equals(p.MainModule.FileName.ToUpper()))
                    {
                        if (p.Id != System.Diagnostics.Process.GetCurrentProcess().Id)
                            p.Kill();
                    }
                }
            }

        }
        /// <summary>
        /// Kills every process whose name matches the launcher name below, ignoring case and
        /// location.
        /// </summary>
        private void KillLaunchProcess()
        {
            lock (lockObject)
            {
                foreach (var p in System.Diagnostics.Process.GetProcesses())
                {
                    if (p.ProcessName.ToUpper().Equals("PRIBETO.SR.IPLAT4C.LAUNCH"))
                        p.Kill();
                }
            }
        }
        private string GetWebServerUrl()
        {
            // A ServerUrl argument overrides the configured project's UpdateUrl.
            if (Args.ServerUrl != null) return Args.ServerUrl;
            return Pribeto.SR.iPlat4c.Configuration.ConfigurationManager.GetCurrentProject().UpdateUrl;
        }
        private string GetLocalUpdatePath()
        {
            // A ClientPath argument is returned unchanged; the base directory gets a trailing
            // separator, e.g. "C:\App" becomes "C:\App\".
            if (Args.ClientPath != null) return Args.ClientPath;
            if (AppDomain.CurrentDomain.BaseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                return AppDomain.CurrentDomain.BaseDirectory;
            return AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar.ToString();
        }
        /// <summary>
        /// Removes Completed items, resets the counter to the remaining checked items and reruns
        /// InvokeUpdate, which retries Error and Not started items and skips those still
        /// downloading.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // 移除已更新完成的项
            int count = lstFiles.CheckedItems.Count;
            // Removing an item shrinks CheckedItems, so the index and count both step back to
            // visit the item that moved into this slot.
            for (int i = 0; i < count; i++)
            {
                var item = lstFiles.CheckedItems[i];
                if (item.SubItems[1].Text.Equals("Completed"))
                {
                    item.Remove();
                    i--;
                    count--;
                }
            }
            // Items still downloading are counted because their completions will still decrement
            // the counter.
            downLoadsCount = lstFiles.CheckedItems.Count;
            InvokeUpdate();
        }

        /// <summary>
        /// Returns true if any checked item is downloading and its name starts with the prefix
        /// below; other downloads never block closing.
        /// </summary>
        private bool FormClosingCheck()
        {
            bool ret = false;
            int count = lstFiles.CheckedItems.Count;
            for (int i = 0; i < count; i++)
            {
                var item = lstFiles.CheckedItems[i];
                if (item.SubItems[1].Text.Equals("Downloading"))
                {
                    if (item.Text.StartsWith("Pribeto."))
                        ret = true;
                }
            }
            return ret;

        }
        /// <summary>
        /// Same steps as btnRefresh_Click.
        /// </summary>
        private void btnRefresh_Click_1(object sender, EventArgs e)
        {
            // 移除已更新完成的项
            int count = lstFiles.CheckedItems.Count;
            for (int i = 0; i < count; i++)
            {
                var item = lstFiles.CheckedItems[i];
                if (item.SubItems[1].Text.Equals("Completed"))
                {
                    item.Remove();
                    i--;
                    count--;
                }
            }
            downLoadsCount = lstFiles.CheckedItems.Count;
            InvokeUpdate();
        }
        #endregion
    }
}
