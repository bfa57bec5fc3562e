/*
 * Loads the client's project settings from an IPlat4C.xml file into one Project object that
 * ConfigurationManager creates on first request and then returns to every caller. Project.Init
 * runs in a fixed order: derive the UserConfig folder from the application base directory, pick
 * the XML path, locate UpdateUrl.eff, parse the default configuration and culture, then read
 * attributes. When UPDATEURL lists several servers separated by semicolons, each is probed with an
 * HTTP HEAD request while a Wait window runs on its own thread, and the first that answers OK is
 * remembered in UpdateUrl.eff for later starts.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;

namespace Pribeto.SR.iPlat4c.Configuration
{
    /// <summary>
    /// 定义iPlat4c所使用的配置文件信息
    /// </summary>
    public abstract class ConfigurationManager
    {
        static Project project;

        /// <summary>
        /// 获取当前活动的iPlat4c工程信息。
        /// </summary>
        /// <returns></returns>
        public static Project GetCurrentProject()
        {
            if (project == null)
                project = new Project();
            return project;
        }

        /// <summary>
        /// 获取当前活动的iPlat4c工程信息。
        /// </summary>
        /// <param name="xmlFileName">指定xml全路径</param>
        /// <returns></returns>
        public static Project GetCurrentProject(string xmlFileName)
        {
            // The argument is used only if no project exists yet; a later call with another path
            // returns the project built earlier.
            if (project == null)
                project = new Project(xmlFileName);
            return project;
        }
    }

    /// <summary>
    /// 定义ep相关的一些设置
    /// </summary>
    public class Project
    {
        /// <summary>
        /// 更新服务器URl地址
        /// </summary>
        public string UpdateUrl { get; set; }

        /// <summary>
        /// 帮助服务器URl地址
        /// </summary>
        public string HelpUrl { get; set; }

        public string ProjectFullName { get; set; }

        /// <summary>
        /// Static, so every Project shares the nodes chosen by the latest GetProjectXmlNode call.
        /// </summary>
        static XmlNode activeProject = null;
        static XmlNode activeConfiguration = null;
        static XmlNode activeCulture = null;
        static Wait wait = null;

        string iplat4cXmlPath = string.Empty;
        /// <summary>
        /// Filled by IsMutiUpdateServer only when UPDATEURL contains a semicolon; it stays empty
        /// for a single address.
        /// </summary>
        List<string> updateUrlList = new List<string>();
        string epPath = string.Empty;
        string effectiveUpdateUrlFileName = string.Empty;
        string effectiveUpdateUrlText = string.Empty;

        internal Project(string xmlFileName)
        {
            // Only the XML path comes from here; epPath and the UpdateUrl.eff location are still
            // derived from the application base directory.
            iplat4cXmlPath = xmlFileName;
            Init();
        }

        /// <summary>
        /// 获取生效更新地址的记忆文件路径(不判断是否实际存在)
        /// 
        /// </summary>
        /// <exception cref="ApplicationException">无法找到存储生效更新地址的记忆文件。</exception> 
        /// <returns>生效更新地址的记忆文件全路径</returns>
        private string GetEffectiveUpdateUrlFileName()
        {
            try
            {
                // epPath ends in UserConfig, so its Parent plus UserConfig\UpdateUrl.eff points
                // inside epPath itself: <base>\UserConfig gives <base>\UserConfig\UpdateUrl.eff.
                // The folder is created when missing, and any failure becomes an
                // ApplicationException carrying the original message.
                DirectoryInfo currenDirectory = new DirectoryInfo(epPath).Parent;
                FileInfo effectiveUpdateUrlFile = new FileInfo(Path.Combine(currenDirectory.FullName, @"UserConfig\UpdateUrl.eff"));
                if (effectiveUpdateUrlFile.Exists)
                    return effectiveUpdateUrlFile.FullName;

                //如果 IPlat4C\UserConfig 路径不存在，则创建该路径
                if (currenDirectory.GetDirectories("UserConfig").Length == 0)
                {
                    currenDirectory.CreateSubdirectory("UserConfig");
                }

                DirectoryInfo UserConfigDirectory = currenDirectory.GetDirectories("UserConfig")[0];
                return Path.Combine(UserConfigDirectory.FullName, "UpdateUrl.eff");
            }
            catch (Exception ex)
            {
                throw new ApplicationException(String.Format("存放UpdateUrl.eff文件时出现错误。{0}", ex.Message));
            }
        }

        private void Init()
        {
            // Combining with UserConfig and taking the directory name strips the base directory's
            // trailing separator, so <base>\ becomes <base> before CheckEpDirectory appends
            // \UserConfig.
            epPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserConfig");
            epPath = Path.GetDirectoryName(epPath);

            #region 验证epPath的路径是否正确，如果不正确，则更正

            epPath = CheckEpDirectory(epPath);

            #endregion

            if (iplat4cXmlPath == String.Empty)
                iplat4cXmlPath = GetIplat4cXmlPath(iplat4cXmlPath);

            // Must precede GetEffectiveUpdateUrl, which reads and writes the file at this path.
            effectiveUpdateUrlFileName = GetEffectiveUpdateUrlFileName();

            // Sets the static nodes that IsMutiUpdateServer and GetProjectAttribute read, so it
            // must run before them.
            GetProjectXmlNode();

            if (!IsMutiUpdateServer())
                UpdateUrl = GetProjectAttribute("UPDATEURL");
            else
                GetEffectiveUpdateUrl();

            // Also catches the case where no listed server answered, since
            // CreatEffectiveFileAndGetUrl then leaves the text empty.
            if (UpdateUrl == null || UpdateUrl == String.Empty)
                throw new ApplicationException("IPlat4C.xml文件中未能读取到有效更新地址。");

            HelpUrl = GetProjectAttribute("HELPURL");
            ProjectFullName = GetProjectAttribute("DESKTOPLINKNAME");
        }

        private bool TestServerIsValid(string url)
        {
            try
            {
                // No Timeout is set, so each probe can wait up to HttpWebRequest's default of 100
                // seconds; error statuses throw from GetResponse and, like any failure, give
                // false, as does a success status other than 200.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    return response.StatusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }

        public void ReGetEffectiveUpdateUrl()
        {
            // A single UPDATEURL has no list to search; it stays the UpdateUrl.
            if (updateUrlList.Count == 0) return;
            var effectiveFile = new FileInfo(effectiveUpdateUrlFileName);
            if (effectiveFile.Exists)
                effectiveFile.Delete();

            GetEffectiveUpdateUrl();
        }

        private void GetEffectiveUpdateUrl()
        {
            FileInfo effectiveUpdateUrlFile = new FileInfo(effectiveUpdateUrlFileName);

            if (effectiveUpdateUrlFile.Exists)
            {
                using (StreamReader reader = effectiveUpdateUrlFile.OpenText())
                {
                    effectiveUpdateUrlText = reader.ReadLine();
                }

                ShowWait();
                bool valid = TestServerIsValid(effectiveUpdateUrlText);
                wait.Invoke(new EventHandler((w, x) => { wait.Close(); }));
                // A remembered server that no longer answers triggers a full re-probe, which shows
                // its own wait window and rewrites the file.
                if (!valid)
                    CreatEffectiveFileAndGetUrl(effectiveUpdateUrlFile);

                UpdateUrl = effectiveUpdateUrlText;
            }
            else
            {
                CreatEffectiveFileAndGetUrl(effectiveUpdateUrlFile);
                UpdateUrl = effectiveUpdateUrlText;
            }
        }

        /// <summary>
        /// The wait window runs its own message loop on a separate thread so it keeps painting
        /// while the probes block this one; this returns once its handle exists, so Invoke works.
        /// </summary>
        private static void ShowWait()
        {
            // Reset first so the loop below waits for this call's form rather than returning at
            // once with one closed earlier. The thread is a foreground thread, so each ShowWait
            // must be followed by the Invoke that closes the form, which ends Application.Run and
            // the thread.
            wait = null;
            new Thread(() =>
            {
                Wait shown = new Wait();
                shown.StartPosition = FormStartPosition.CenterScreen;
                shown.HandleCreated += delegate { wait = shown; };
                Application.Run(shown);
            }).Start();
            while (wait == null)
                Thread.Sleep(10);
        }

        private void CreatEffectiveFileAndGetUrl(FileInfo effectiveUpdateUrl)
        {
            ShowWait();
            // The first reachable server in list order is written to the file. If none answers,
            // nothing is written and effectiveUpdateUrlText is left empty.
            effectiveUpdateUrlText = string.Empty;
            // Servers are tried one after another in UPDATEURL order; an empty piece from a
            // trailing semicolon fails its probe and is passed over.
            foreach (string url in updateUrlList)
            {
                if (TestServerIsValid(url))
                {
                    using (StreamWriter writer = effectiveUpdateUrl.CreateText())
                    {
                        writer.WriteLine(url);
                    }
                    effectiveUpdateUrlText = url;
                    break;
                }
            }

            wait.Invoke(new EventHandler((w, x) => { wait.Close(); }));
        }

        internal Project()
        {
            Init();
        }
        private bool IsMutiUpdateServer()
        {
            // Requires the UPDATEURL attribute on the chosen Project node. Split keeps empty
            // pieces, so A;B; yields three entries, the last one empty.
            string updateUrl = activeProject.Attributes["UPDATEURL"].Value;
            if (updateUrl.IndexOf(";") >= 0)
            {
                foreach (string url in updateUrl.Split(';'))
                    updateUrlList.Add(url);

                if (updateUrlList.Count > 0)
                    return true;
            }

            return false;
        }

        private void GetProjectXmlNode()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs or entities the file references are not fetched during Load.
            doc.XmlResolver = null;
            using (FileStream stream = new FileStream(iplat4cXmlPath, FileMode.Open, FileAccess.Read))
            {
                doc.Load(stream);

                XmlNode root = doc.SelectSingleNode(@"ProjectConfigFile");
                // The configurations element must be the last child of ProjectConfigFile and carry
                // a Default attribute; the configuration whose Name equals it, trimmed and
                // ignoring case, is chosen, and none matching ends in the exception below.
                XmlNode configurationsNode = root.LastChild;
                XmlAttribute defaultAttr = configurationsNode.Attributes["Default"];
                string defaultName = defaultAttr.Value;

                foreach (XmlNode config in configurationsNode.ChildNodes)
                {
                    XmlAttribute nameAttr = config.Attributes?["Name"];
                    if (nameAttr != null && nameAttr.Value.Trim().ToUpper() == defaultName.Trim().ToUpper())
                    {
                        activeConfiguration = config;
                        activeProject = config.SelectSingleNode("Project");
                        activeCulture = null;
                        // Scans every section of the chosen configuration; the last element whose
                        // Name equals the current culture name, ignoring case, becomes
                        // activeCulture, and none leaves it null.
                        foreach (XmlNode section in config.ChildNodes)
                        {
                            if (section.ChildNodes != null)
                            {
                                foreach (XmlNode culture in section.ChildNodes)
                                {
                                    XmlAttribute nameAttribute = culture.Attributes?["Name"];
                                    if (nameAttribute != null && nameAttribute.Value.Equals(Thread.CurrentThread.CurrentCulture.Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        activeCulture = culture;
                                    }
                                }
                            }
                        }
                        return;
                    }
                }
            }
            throw new ApplicationException(@"Error in IPlat4C.XML");
        }

        private string GetProjectAttribute(string attribute)
        {
            if (activeProject.Attributes[attribute] != null)
            {
                // The culture's ProjectFullName replaces DESKTOPLINKNAME only when the Project
                // node also has DESKTOPLINKNAME; a missing attribute gives an empty string.
                if ((activeCulture != null) && attribute.Equals("DESKTOPLINKNAME", StringComparison.OrdinalIgnoreCase))
                {
                    if (activeCulture.Attributes["ProjectFullName"] != null)
                        return activeCulture.Attributes["ProjectFullName"].Value;
                }

                return activeProject.Attributes[attribute].Value;
            }
            else
                return string.Empty;
        }


        private string GetIplat4cXmlPath(string iplat4cXmlPath)
        {
            // The argument is ignored; the result is always IPLAT4C.xml inside epPath.
            iplat4cXmlPath = epPath + @"\IPLAT4C.xml";
            return iplat4cXmlPath;
        }

        private static string CheckEpDirectory(string fileDirectory)
        {
            //Launcher启动，需要先检查文件路径是否正确
            /*eg:ApplicationLoader.exe启动路径：src\Files\ApplicationLoader\ApplicationLoader.exe		*/
            /*真正的客户端路径路径：src\Files\EP\UserConfig\IPlat4C.xml */
            if (fileDirectory.IndexOf("ApplicationLoader") >= 0)
            {
                // Everything from the first \ApplicationLoader on is cut:
                // <root>\Files\ApplicationLoader becomes <root>\Files, and the check below appends
                // \UserConfig, giving <root>\Files\UserConfig.
                fileDirectory = fileDirectory.Remove(fileDirectory.IndexOf(@"\ApplicationLoader"));
            }

            if (!fileDirectory.ToUpper().EndsWith("USERCONFIG"))
            {
                fileDirectory += "\\UserConfig";
            }
            return fileDirectory;
        }
    }


}
