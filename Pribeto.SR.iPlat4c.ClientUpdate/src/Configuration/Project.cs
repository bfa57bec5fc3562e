/*
 * Loads the client-update settings from IPLAT4C.xml. It picks the configuration whose Name matches
 * the Default attribute, that configuration's Project element, and a culture node matching the
 * current thread culture, then reads the update URL, help URL and desktop link name. Init runs
 * these steps in a fixed order because each lookup needs the paths and nodes set by the steps
 * before it. When UPDATEURL lists several servers separated by semicolons, each is probed with an
 * HTTP HEAD request while a wait form runs on its own thread. The first server that answers is
 * cached in UpdateUrl.eff and reused on later runs. The XML nodes and the wait form are static and
 * shared by all instances.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Xml;

namespace Pribeto.SR.iPlat4c.Configuration
{
    /// <summary>
    /// iPlat4C配置项定义
    /// </summary>
    /// <remarks>
    /// iplat4c项目的配置定义，当前配置类型分为系统，插件，客户端三部分
    /// 此类封装了iplat4c上述三部分的全部配置
    /// 配置类型对应IPLAT4C.XML配置项的Configuration
    /// 每个节点对应IPLAT4C.XML配置项的Configuration字节点（大项目名或子项目名）
    /// 配置类型不区分大小写，子项目节点区分大小写
    /// </remarks>
    public class Project
    {
        /// <summary>
        /// 当前活动的Project节点
        /// </summary>
        private static XmlNode activeProject = null;

        /// <summary>
        /// 当前活动的Configuration
        /// </summary>
        private static XmlNode activeConfiguration = null;

        
        /// <summary>
        /// 当前活动的Culture
        /// </summary>
        private static XmlNode activeCulture = null;

        /// <summary>
        /// 当前的等待界面
        /// </summary>
        private static Wait wait = null;

        /// <summary>
        /// 更新Url路径：http://localhost:8032/UpdateFile/UpdateFile
        /// </summary>
        public string UpdateUrl { get; set; }

        /// <summary>
        /// 工具帮助文档的Url路径：http://localhost:8032/UpdateFile/HelpFile
        /// </summary>
        public string HelpUrl { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string ProjectFullName { get; set; }

        /// <summary>
        /// IPLAT4C.XML物理路径
        /// </summary>
        private string iplat4cXmlPath = string.Empty;

        /// <summary>
        /// 更新字符串列表
        /// </summary>
        private List<string> updateUrlList = new List<string>();

        /// <summary>
        /// EP目录路径
        /// </summary>
        private string epPath = string.Empty;

        /// <summary>
        /// 有效更新地址文件
        /// </summary>
        private string effectiveUpdateUrlFileName = string.Empty;

        /// <summary>
        /// 有效更新地址
        /// </summary>
        private string effectiveUpdateUrlText = string.Empty;

        /// <summary>
        /// 构造方法，可指定IPLAT4C.XML路径
        /// </summary>
        /// <param name="xmlFileName">配置文件物理地址（含文件名）</param>
        internal Project(string xmlFileName)
        {
            // An explicit path skips the default lookup in Init, which fills iplat4cXmlPath only
            // when it is still empty.
            iplat4cXmlPath = xmlFileName;

            Init();
        }


        /// <summary>
        /// 获取有效的更新文件名
        /// </summary>
        /// <remarks>
        /// 如果UserConfig目录下没有文件，文件不存在，该方法将新创建文件，然后再返回路径信息。
        /// 如果读取目录出错，返回异常信息
        /// </remarks>
        /// <returns>返回有效更新地址文件的路径</returns>
        private string GetEffectiveUpdateUrlFileName()
        {

            try
            {
                // epPath ends in UserConfig, so its Parent is the folder holding it; for epPath
                // ...\EP\UserConfig the cache file is ...\EP\UserConfig\UpdateUrl.eff.
                DirectoryInfo ep = new DirectoryInfo(epPath).Parent;//\AP\EP
                FileInfo effectiveUpdateUrl = new FileInfo(Path.Combine(ep.FullName, @"UserConfig\UpdateUrl.eff"));
              
                if (effectiveUpdateUrl.Exists)
                    return effectiveUpdateUrl.FullName;
                else
                {
                    // The file itself is not created here; only the UserConfig folder is ensured,
                    // and CreatEffectiveFileAndGetUrl writes the file once a server answers.
                    if (ep.GetDirectories("UserConfig").Length == 0)
                    {
                        ep.CreateSubdirectory("UserConfig");
                    }
                    DirectoryInfo userConfig = ep.GetDirectories("UserConfig")[0];

                    return Path.Combine(userConfig.FullName, "UpdateUrl.eff");
                }
            }
            catch (Exception e)
            {
                // Any IO or path error is rethrown as ApplicationException carrying the original
                // message, so callers see one exception type.
                throw new ApplicationException(string.Format("存放UpdateUrl.eff文件时出现错误。{0}", e.Message));
            }
        }


        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Combining with UserConfig and then taking the directory name strips a trailing
            // separator from the base directory, so ...\EP\ becomes ...\EP, to which
            // CheckEpDirectory appends \UserConfig again.
            epPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserConfig");
            epPath = Path.GetDirectoryName(epPath);
            epPath = CheckEpDirectory(epPath);
            
            if (iplat4cXmlPath == string.Empty)
                iplat4cXmlPath = GetIplat4cXmlPath(iplat4cXmlPath);

            // The cache file name must be known before the update URL is resolved, and
            // GetProjectXmlNode must run before IsMutiUpdateServer, which reads activeProject.
            effectiveUpdateUrlFileName = GetEffectiveUpdateUrlFileName();

            GetProjectXmlNode();

            //多个更新地址，则通过读取有效更新地址文件UpdateUrl.eff设置UpdateUrl
            if (!IsMutiUpdateServer())
                UpdateUrl = GetProjectAttribute("UPDATEURL");
            else
                GetEffectiveUpdateUrl();//UpdateUrl = effectiveUpdateUrlText

            // When several servers are listed and none answers, effectiveUpdateUrlText stays
            // empty, so this check also fails when no listed server is reachable.
            if (UpdateUrl == null || UpdateUrl == string.Empty)
                throw new ApplicationException("IPlat4C.xml文件中未能读取到有效更新地址。");

            // A missing HELPURL or DESKTOPLINKNAME yields an empty string rather than an error.
            HelpUrl = GetProjectAttribute("HELPURL");

            ProjectFullName = GetProjectAttribute("DESKTOPLINKNAME");
        }


        /// <summary>
        /// 测试服务器是否可用
        /// </summary>
        /// <param name="url"></param>
        /// <returns>True/False</returns>
        private bool TestServerIsValid(string url)
        {
            try
            {
                // A HEAD request fetches only headers, and only status 200 counts. GetResponse
                // throws for error statuses and unreachable hosts, and any exception, including
                // one from a malformed URL, yields false.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    return (response.StatusCode == HttpStatusCode.OK);
            }
            catch
            { return false; }
        }


        /// <summary>
        /// 在检测到无效服务器地址之后，要求再次刷新服务器地址
        /// </summary>
        public void ReGetEffectiveUpdateUrl()
        {
            // The list is filled only when UPDATEURL held semicolons, so with a single server
            // nothing is probed again.
            if (updateUrlList.Count == 0) return;
            //删除原有的有效更新地址文件
            FileInfo effectiveUpdateUrl = new FileInfo(effectiveUpdateUrlFileName);
            // Removing the cache forces GetEffectiveUpdateUrl into the branch that probes every
            // listed server.
            if (effectiveUpdateUrl.Exists)
                effectiveUpdateUrl.Delete();
            GetEffectiveUpdateUrl();
        }


        /// <summary>
        /// 获取有效的更新地址，并且写入地址文件
        /// </summary>
        private void GetEffectiveUpdateUrl()
        {
            FileInfo effectiveUpdateUrl = new FileInfo(effectiveUpdateUrlFileName);
            //已经存在有效更新文件，不用再检测其他更新地址
            if (effectiveUpdateUrl.Exists)
            {
                using (StreamReader sr = effectiveUpdateUrl.OpenText())
                {
                    // Only the first line of the cache is used as the URL.
                    effectiveUpdateUrlText = sr.ReadLine();
                }

                ShowWait();
                bool valid = TestServerIsValid(effectiveUpdateUrlText);
                // Close is passed to the form's own thread through Invoke, which ends
                // Application.Run and lets that thread finish. This must happen before the next
                // ShowWait, which overwrites the static wait field.
                wait.Invoke((EventHandler)(delegate { wait.Close(); }));

                //效更新文件内地址无效，重新搜索有效地址
                if (!valid)
                    CreatEffectiveFileAndGetUrl(effectiveUpdateUrl);

                // After a failed probe, UpdateUrl takes whatever the new search found, which may
                // be empty.
                UpdateUrl = effectiveUpdateUrlText;
            }
            else//不存在有效更新文件，要求搜索有效地址
            {
                CreatEffectiveFileAndGetUrl(effectiveUpdateUrl);
                UpdateUrl = effectiveUpdateUrlText;
            }
        }


        /// <summary>
        /// 在另一线程显示等待界面，窗口句柄建立后返回，之后才能Invoke关闭它
        /// </summary>
        private static void ShowWait()
        {
            wait = null;
            // The form gets its own message loop on a new thread, so it stays responsive while the
            // calling thread blocks in the HTTP probes.
            new Thread(() =>
            {
                Wait shown = new Wait();
                shown.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                // wait is set only once the window handle exists, because Invoke on the form needs
                // a handle; the loop below polls in 10 ms steps until then.
                shown.HandleCreated += delegate { wait = shown; };
                System.Windows.Forms.Application.Run(shown);
            }).Start();
            while (wait == null)
                Thread.Sleep(10);
        }

        /// <summary>
        /// 创建有效更新地址，保存可访问的更新地址
        /// </summary>
        /// <remarks>
        /// 判断是否有多个更新地址，循环遍历至到读取到有效更新地址为止，将有效地址写入文件
        /// </remarks>
        /// <param name="effectiveUpdateUrl">有效更新地址文件的路径</param>   
        private void CreatEffectiveFileAndGetUrl(FileInfo effectiveUpdateUrl)
        {
            ShowWait();
            effectiveUpdateUrlText = string.Empty;

            // Servers are tried in the order listed in UPDATEURL, and the search stops at the
            // first that answers; for x;y where x fails and y answers, y is written and returned.
            foreach (string url in updateUrlList)
            {
                if (TestServerIsValid(url))
                {
                    // CreateText overwrites the cache file; if no server answers, nothing is
                    // written and the file keeps its previous content.
                    using (StreamWriter sw = effectiveUpdateUrl.CreateText())
                    {
                        sw.WriteLine(url);
                    }

                    effectiveUpdateUrlText = url;
                    break;
                }
            }

            wait.Invoke((EventHandler)(delegate { wait.Close(); }));
        }


        #region 获取IPLAT4C.XML数据


        /// <summary>
        /// 构造方法，使用缺省的IPLAT4C.XML路径
        /// </summary>
        internal Project()
        {
            Init();
        }

        /// <summary>
        /// 检测是否有多个更新地址
        /// </summary>
        /// <returns></returns>
        private bool IsMutiUpdateServer()
        {
            // Example: x;y gives two entries, and a trailing semicolon adds an empty entry, which
            // TestServerIsValid rejects. Each call appends to updateUrlList.
            string updateUrl = activeProject.Attributes["UPDATEURL"].Value;

            //设置了多个更新地址
            if (updateUrl.IndexOf(";") >= 0)
            {
                string[] urlSeperate = updateUrl.Split(';');
                foreach (string url in urlSeperate)
                    updateUrlList.Add(url);

                if (updateUrlList.Count > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// 获得特定的配置节点
        /// </summary>
        private void GetProjectXmlNode()
        {
            XmlDocument xmlDoc = new XmlDocument();
            using (FileStream fs = new FileStream(iplat4cXmlPath, FileMode.Open, FileAccess.Read))
            {
                xmlDoc.Load(fs);
                // The last child node of ProjectConfigFile carries the Default attribute naming
                // the configuration to activate.
                XmlNode xmlNode = xmlDoc.SelectSingleNode("ProjectConfigFile");
                XmlNode xmlRoot = xmlNode.LastChild;
                XmlAttribute xmlAtt = xmlRoot.Attributes["Default"];
                string defaultProject = xmlAtt.Value;

                foreach (XmlNode item in xmlRoot.ChildNodes)
                {
                    // Attributes is null for non-element nodes such as comments, hence the
                    // null-conditional access. Names are compared trimmed and upper-cased, so "dev
                    // " matches "DEV".
                    XmlAttribute attribute = item.Attributes?["Name"];
                    if (attribute != null && attribute.Value.Trim().ToUpper() == defaultProject.Trim().ToUpper())
                    {
                        activeConfiguration = item;
                        activeProject = item.SelectSingleNode("Project");

                        activeCulture = null;
                        // Every grandchild of the configuration is checked and the loop does not
                        // stop on a match, so the last node whose Name equals the current culture
                        // name (e.g. zh-CN) wins; activeCulture stays null if none matches.
                        foreach (XmlNode culture in item.ChildNodes)
                        {
                            if (culture.ChildNodes != null)
                            {
                                foreach (XmlNode itemCulture in culture.ChildNodes)
                                {
                                    XmlAttribute attributeCulture = itemCulture.Attributes?["Name"];
                                    //名称的大小写没有影响
                                    /*激活当前进程语言配置*/
                                    if (attributeCulture != null && attributeCulture.Value.Equals(System.Threading.Thread.CurrentThread.CurrentCulture.Name, StringComparison.OrdinalIgnoreCase))
                                    {
                                        activeCulture = itemCulture;
                                    }
                                } 
                            }
                        }
                        // Returns at the first matching configuration; if none matches, the
                        // exception below is thrown.
                        return;
                    }
                }
            }
            throw new ApplicationException("Error in IPlat4C.XML");
        }


        /// <summary>
        /// 获得Project标记中的属性
        /// </summary>
        /// <param name="attribute">属性名称（大小写不敏感）</param>
        /// <returns></returns>
        private string GetProjectAttribute(string attribute)
        {
            // The culture override applies only to DESKTOPLINKNAME, and only when the Project
            // element also has that attribute; otherwise the result is empty even if the culture
            // node has ProjectFullName.
            if (activeProject.Attributes[attribute] != null)
            {
                /*由Configuration的Culture制定的属性值*/
                if (activeCulture != null && attribute.Equals("DESKTOPLINKNAME", StringComparison.OrdinalIgnoreCase))
                {
                    if (activeCulture.Attributes["ProjectFullName"] != null)
                        return activeCulture.Attributes["ProjectFullName"].Value;
                }

                return activeProject.Attributes[attribute].Value;
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// 获取IPlat4c.xml物理路径
        /// </summary>
        /// <remarks>ClientUpdate只能处理iplat4c.xml文件不再区分Application目录（只能存放一个update应用程序）</remarks>
        /// <param name="iplat4cXmlPath"></param>
        private string GetIplat4cXmlPath(string iplat4cXmlPath)
        {
            // The argument is ignored; the file is always IPLAT4C.xml directly inside epPath, that
            // is, in the UserConfig folder.
            iplat4cXmlPath = epPath + "\\IPLAT4C.xml";
            return iplat4cXmlPath;
        }
        #endregion


        private static string CheckEpDirectory(string fileDirectory)
        {
            // Example: ...\EP\ApplicationLoader\bin becomes ...\EP and then ...\EP\UserConfig; a
            // path already ending in UserConfig, in any letter case, is left as it is.
            if (fileDirectory.IndexOf("ApplicationLoader") >= 0)
            {
                fileDirectory = fileDirectory.Remove(fileDirectory.IndexOf("\\ApplicationLoader"));
            }
            if (!fileDirectory.ToUpper().EndsWith("USERCONFIG"))
            {
                fileDirectory += "\\UserConfig";
            }
            return fileDirectory;
        }
    }
}
