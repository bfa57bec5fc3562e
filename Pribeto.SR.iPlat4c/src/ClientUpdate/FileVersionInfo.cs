/*
 * Works out which client files an update must download or delete by comparing a local XML version
 * list with one read from the update server. Each list is a FileInfo table of Name and
 * LastWriteTime rows. GetFileInfos turns a loaded DataSet into FileVersionInfo objects, skipping
 * names that are rooted or step out of the client folder, and can index them in a Hashtable by
 * upper-cased trimmed name. The GetDownLoad methods load both lists into the static
 * ClientFileVersionInfos and ServerFileVersionInfos fields, then keep server entries that are new
 * or whose time text differs.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Collections;

namespace Pribeto.SR.iPlat4c.ClientUpdate
{
    /// <summary>
    /// 管理客户端文件和服务器文件列表。
    /// </summary>
    /// 
    public class FileVersionInfo
    {
        #region 公共属性
        public string Name { get; set; }
        public string LastWriteTime { get; set; }
        /// <summary>
        /// Overwritten by every GetDownLoadFiles or GetDownLoadAndDeleteFiles call, so they hold
        /// the most recent comparison; the client list is null when no local version file exists.
        /// </summary>
        public static IList<FileVersionInfo> ClientFileVersionInfos ;
            public static IList<FileVersionInfo> ServerFileVersionInfos;
        #endregion

        public FileVersionInfo(string name, string lastWriteTime)
        {
            Name = name;
            LastWriteTime = lastWriteTime;
        }

        /// <summary>
        /// 获得服务器文件创建时间
        /// /// </summary>
        /// <param name="url">文件自然服务器全物理地址</param>
        /// <returns></returns>
        public static string CreateTime(string url)
        {
            // Loads the XML at url into a fresh DataSet and returns the cell at column index 3 of
            // the first ServerInfo row; any failure, such as an unreadable url, a missing table or
            // no rows, yields an empty string instead of an exception.
            try
            {
                DataSet DsServerXmlFile = new DataSet();
                DsServerXmlFile.ReadXml(url);
                return DsServerXmlFile.Tables["ServerInfo"].Rows[0][3].ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        #region 公共method

        /// <summary>
        /// 从数据集中取出文件信息列表。
        /// </summary>
        /// <param name="ds">包含文件信息列表的数据集。</param>
        /// <returns></returns>
        public static IList<FileVersionInfo> GetFileInfos(DataSet ds)
        {
            return GetFileInfos(ds, null);
        }

        /// <summary>
        /// 从数据集中取出文件信息列表。
        /// </summary>
        /// <param name="fileInfosDataset">包含文件信息列表的数据集。</param>
        /// <param name="fileVersionInfosCache">用来存储文件和最后修改时间信息的集合</param>
        /// <returns></returns>
        public static IList<FileVersionInfo> GetFileInfos(DataSet fileInfosDataset, Hashtable fileVersionInfosCache)
        {
            // A null dataset, which ReadClientXmlFile returns when the local version file is
            // missing, gives null rather than an empty list; the GetDownLoad methods use that to
            // tell a missing local file from an empty one.
            if (fileInfosDataset == null) return null;
            IList<FileVersionInfo> files = new List<FileVersionInfo>();
            // A version file whose rows were all deleted is written without its table.
            if (fileInfosDataset.Tables["FileInfo"] == null) return files;
            foreach (DataRow row in fileInfosDataset.Tables["FileInfo"].Rows)
            {
                // Rows with a rejected name are left out of both the list and the cache, so they
                // never appear in any download or delete result.
                if (!IsRelativeInsideFolder(row["Name"].ToString())) continue;
                FileVersionInfo file = new FileVersionInfo(row["Name"].ToString(), row["LastWriteTime"].ToString());
                files.Add(file);
                // The list keeps the name as written while the cache key is upper-cased and
                // trimmed, so EP\a.dll and "ep\A.DLL " share one key; Hashtable.Add throws
                // ArgumentException when such a key repeats within one dataset.
                if (fileVersionInfosCache != null) fileVersionInfosCache.Add(row["Name"].ToString().ToUpper().Trim(), file);
            }
            return files;
        }

        /// <summary>
        /// 从数据集中取出文件信息列表。
        /// </summary>
        /// <param name="clientFilePath">本地文件版本信息文件路径。</param>
        /// <param name="serverFileUrl">服务器文件的版本信息文件路径。</param>
        /// <param name="folders">文件夹（相对ep路径）列表，某些文件只有放在列表中的目录或者不放在列表中的目录才会下载。(大小写不敏感)</param>       
        /// <param name="excludeFolders">列表中的folders是需要排除的还是必须包括(true:排除;false:包括;)</param>       
        /// <returns></returns>
        public static IList<FileVersionInfo> GetDownLoadFiles(string clientFilePath, string serverFileUrl, string[] folders, bool excludeFolders)
        {
            IList<FileVersionInfo> versionInfos = GetDownLoadFiles(clientFilePath, serverFileUrl);
            IList<FileVersionInfo> returnInfos = new List<FileVersionInfo>();

            foreach (FileVersionInfo fileVersionInfo in versionInfos)
            {
                // needUpdate starts at excludeFolders and flips once for every matching folder;
                // with folders null nothing is filtered. Example: excludeFolders true and folders
                // {EP\}: EP\a.dll flips to false and is skipped, bin\b.dll stays true and is kept;
                // with false the outcome reverses. A name matched by two folders flips twice and
                // ends where it began.
                bool needUpdate = excludeFolders;//如果不作筛选，则全部更新
                if (folders != null)
                {
                    Array.ForEach(folders, folder =>
                    {
                        // A case-insensitive prefix test, so a folder given without a trailing
                        // backslash also matches longer names sharing its prefix; the entry ~~
                        // matches names containing no backslash, meaning top-level files.
                        if (fileVersionInfo.Name.ToUpper().StartsWith(folder.ToUpper()))
                            needUpdate = !needUpdate;
                        else if (folder.Trim() == "~~" && fileVersionInfo.Name.IndexOf("\\") < 0)
                            needUpdate = !needUpdate;
                    });
                    if (!needUpdate) continue;//该文件夹被忽略            
                }
                returnInfos.Add(fileVersionInfo);
            }
            return returnInfos;
        }

        /// <summary>
        /// 将配置文件放置于首数据，预防因批量更新文件导致系统崩溃后，下一次更新无法进行。
        /// </summary>
        /// <param name="fileVersionInfos">从更新服务器中扫描出的所有文件列表</param>
        /// <returns></returns>
        public static IList<FileVersionInfo> MoveConfigFileToTop(IList<FileVersionInfo> fileVersionInfos)
        {
            // The as-cast relies on the argument being a List<FileVersionInfo>, which holds for
            // lists built by GetFileInfos and GetDownLoadFiles; the list is reordered in place and
            // returned, not copied.
            List<FileVersionInfo> fileVersionInfosList = fileVersionInfos as List<FileVersionInfo>;

            // Each step swaps rather than shifts, and names must match exactly apart from case.
            // Example: [A, B, EP\IPLAT4C.XML, C] becomes [EP\IPLAT4C.XML, B, A, C].
            int iplat4cIndex = fileVersionInfosList.FindIndex(x => x.Name.ToUpper() == "EP\\IPLAT4C.XML");
            if (iplat4cIndex >= 0)
            {
                FileVersionInfo tempInfos = fileVersionInfosList[iplat4cIndex];
                fileVersionInfosList[iplat4cIndex] = fileVersionInfosList[0];
                fileVersionInfosList[0] = tempInfos;
            }


            int consoleIndex = fileVersionInfosList.FindIndex(x => x.Name.ToUpper() == "PRIBETO.SR.IPLAT4C.CLIENTUPDATE.EXE.CON");
            // The Count checks keep a short list from indexing past its end; the two .CON files go
            // to slots 1 and 2 whether or not slot 0 was filled.
            if (consoleIndex >= 0 && fileVersionInfosList.Count > 1)
            {
                FileVersionInfo tempInfos = fileVersionInfosList[consoleIndex];
                fileVersionInfosList[consoleIndex] = fileVersionInfosList[1];
                fileVersionInfosList[1] = tempInfos;
            }


            int luncherIndex = fileVersionInfosList.FindIndex(x => x.Name.ToUpper() == "PRIBETO.SR.IPLAT4C.LAUNCH.EXE.CON");
            if (luncherIndex >= 0 && fileVersionInfosList.Count > 2)
            {
                FileVersionInfo tempInfos = fileVersionInfosList[luncherIndex];
                fileVersionInfosList[luncherIndex] = fileVersionInfosList[2];
                fileVersionInfosList[2] = tempInfos;
            }

            return fileVersionInfosList;
        }

        /// <summary>
        /// 获得需要更新的文件列表。
        /// </summary>
        /// <param name="clientFilePath">本地文件版本信息文件路径。</param>
        /// <param name="serverFileUrl">服务器文件的版本信息文件路径。</param>
        /// <returns></returns>
        public static IList<FileVersionInfo> GetDownLoadFiles(string clientFilePath, string serverFileUrl)
        {
            IList<FileVersionInfo> returnInfos = new List<FileVersionInfo>();

            DataSet DsClientXmlFile = new DataSet();
            // A missing local file becomes a null DataSet and then a null client list; the server
            // file is read without a guard, so a read or parse failure there reaches the caller.
            DsClientXmlFile = ReadClientXmlFile(clientFilePath, DsClientXmlFile);
            DataSet DsServerXmlFile = new DataSet();
            DsServerXmlFile.ReadXml(serverFileUrl);

            Hashtable clientFileVersionInfosCache = new Hashtable();

            ClientFileVersionInfos = GetFileInfos(DsClientXmlFile, clientFileVersionInfosCache);
            ServerFileVersionInfos = GetFileInfos(DsServerXmlFile, null);

            //本地尚无版本信息文件时，返回服务器上的全部文件
            if (ClientFileVersionInfos == null) return MoveConfigFileToTop(ServerFileVersionInfos);

            #region 1.从服务器上添加新添加的文件和上次更新后修改过的文件。
            foreach (FileVersionInfo serverFileVersionInfo in ServerFileVersionInfos)
            {
                // Same key form as in GetFileInfos. LastWriteTime is compared as text, so any
                // difference in the string, even another format for the same moment, marks the
                // file for download.
                FileVersionInfo clientFileVersionInfo = (FileVersionInfo)clientFileVersionInfosCache[serverFileVersionInfo.Name.ToUpper().Trim()];
                if (clientFileVersionInfo == null || clientFileVersionInfo.LastWriteTime != serverFileVersionInfo.LastWriteTime)
                {
                    returnInfos.Add(serverFileVersionInfo);
                }
            }
            #endregion

            returnInfos = MoveConfigFileToTop(returnInfos);

            return returnInfos;
        }

        /// <summary>
        /// 获得需要更新与删除的文件列表。
        /// </summary>
        /// <param name="clientFilePath">本地文件版本信息文件路径。</param>
        /// <param name="serverFileUrl">服务器文件的版本信息文件路径。</param>
        /// <returns></returns>
        public static IList<FileVersionInfo> GetDownLoadAndDeleteFiles(string clientFilePath, string serverFileUrl)
        {
            IList<FileVersionInfo> returnInfos = new List<FileVersionInfo>();

            DataSet DsClientXmlFile = new DataSet();
            DsClientXmlFile = ReadClientXmlFile(clientFilePath, DsClientXmlFile);
            DataSet DsServerXmlFile = new DataSet();
            DsServerXmlFile.ReadXml(serverFileUrl);

            Hashtable clientFileVersionInfosCache = new Hashtable();
            // The server table is needed here too, to find client files the server no longer
            // lists.
            Hashtable serverFileVersionInfosCache = new Hashtable();

            ClientFileVersionInfos = GetFileInfos(DsClientXmlFile, clientFileVersionInfosCache);
            ServerFileVersionInfos = GetFileInfos(DsServerXmlFile, serverFileVersionInfosCache);

            //本地尚无版本信息文件时，返回服务器上的全部文件
            if (ClientFileVersionInfos == null) return ServerFileVersionInfos;

            #region 1.从服务器上添加新添加的文件和上次更新后修改过的文件。
            foreach (FileVersionInfo serverFileVersionInfo in ServerFileVersionInfos)
            {
                FileVersionInfo clientFileVersionInfo = (FileVersionInfo)clientFileVersionInfosCache[serverFileVersionInfo.Name.ToUpper().Trim()];
                if (clientFileVersionInfo == null || clientFileVersionInfo.LastWriteTime != serverFileVersionInfo.LastWriteTime)
                {
                    returnInfos.Add(serverFileVersionInfo);
                }
            }
            #endregion

            #region 2.将本地客户端上的文件在服务器中不存在的文件删除。(暂时只删除dll，exe文件)
            // Appended entries are the client's own objects with no flag, so a caller separates
            // them from downloads by their absence from ServerFileVersionInfos. Unlike
            // GetDownLoadFiles, this skips MoveConfigFileToTop, and the no-local-file case returns
            // the static server list itself.
            foreach (FileVersionInfo clientFileVersionInfo in ClientFileVersionInfos)
            {
                if (!serverFileVersionInfosCache.Contains(clientFileVersionInfo.Name.ToUpper().Trim()))
                    if (clientFileVersionInfo.Name.ToUpper().EndsWith(".EXE") || clientFileVersionInfo.Name.ToUpper().EndsWith(".DLL"))
                        returnInfos.Add(clientFileVersionInfo);
            }
            #endregion

            return returnInfos;
        }
        #endregion

        #region 私有method

        /// <summary>
        /// 判断文件名是否为不超出客户端目录的相对路径
        /// </summary>
        /// <param name="name">文件相对路径</param>
        /// <returns></returns>
        private static bool IsRelativeInsideFolder(string name)
        {
            string trimmed = name.Trim();
            // Rejects invalid path characters, any colon (drive letters included) and rooted
            // names. Example: EP\a.dll passes; EP\..\a.dll fails below, since splitting on both
            // separators yields a trimmed ".." part.
            if (trimmed.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || trimmed.IndexOf(':') >= 0 || Path.IsPathRooted(trimmed))
                return false;
            foreach (string part in trimmed.Split('\\', '/'))
            {
                if (part.Trim() == "..")
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 读取本地客户端iPlat4c的XML文件
        /// /// </summary>
        /// <param name="clientFilePath">本地客户端XML文件绝对路径</param>
        /// <param name="dsClientXmlFile">存于本地客户端XML文件的数据集</param>
        /// <returns></returns>
        private static DataSet ReadClientXmlFile(string clientFilePath, DataSet dsClientXmlFile)
        {
            try
            {
                // The DataSet passed in is filled in place and returned; only
                // FileNotFoundException maps to null, and other read or parse exceptions
                // propagate.
                dsClientXmlFile.ReadXml(clientFilePath);
            }
            catch(FileNotFoundException)
            {
                dsClientXmlFile = null;
            }
            return dsClientXmlFile;
        }
        #endregion
    }
}
